/*
 * Hosts the application's navigation window and runs its startup and exit sequence. On load it
 * resets DTC paging in the shared common state, deletes leftover temp log and updater files, and
 * sets the working directory to the executable's folder. It then writes a log header, creates the
 * date-time checker and reads the registration flag from the current user's registry, offering
 * registration when the flag is absent, before navigating to the manufacturer home page. The close
 * handler and the Exit menu item run the same confirmation check, gated by common.askBeforeExit
 * and a registry value, before shutting the application down.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

namespace ObdDiagScanWpf
{
  // Logique d'interaction pour MainWindow.xaml
  public sealed partial class MainWindow : NavigationWindow
  {
    public MainWindow()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Window loaded ===================================================================================================
    /// </summary>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      //--------------------------------------------------------------------------------------
      // Pagination de la liste des défauts
      //--------------------------------------------------------------------------------------
      common.dtcPaging = default(common.Pagination);
      // Paging restarts at page 1 with 50 entries per page; the struct is reset to its default
      // first so no earlier paging fields carry over.
      common.dtcPaging.currPage = 1;
      common.dtcPaging.pageSize = 50;

      //--------------------------------------------------------------------------------------
      // destroy log file exist
      //--------------------------------------------------------------------------------------
      string pathLogFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "OBD_diag.log");
      // Deleting the previous temp log is best effort: any exception, such as a locked file, is
      // swallowed so startup continues, and File.Delete does not throw when the file is simply
      // absent.
      try
      {
        System.IO.File.Delete(pathLogFile);
      }
      catch { }

      //--------------------------------------------------------------------------------------
      // set current directory
      //--------------------------------------------------------------------------------------
      string dxDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      // Relative file paths used later in the run resolve against the executable's folder rather
      // than the folder the process was launched from.
      System.IO.Directory.SetCurrentDirectory(dxDir);

      //--------------------------------------------------------------------------------------
      // destroy scanner update file exist
      //--------------------------------------------------------------------------------------
      common.updaterPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\OBD_Scanner\OBD_Scanner.exe";
      // common.updaterPath is assigned before the delete attempt because the Update menu item
      // later starts whatever file is at that path; the delete itself is best effort, like the log
      // deletion above.
      try
      {
        System.IO.File.Delete(common.updaterPath);
      }
      catch { }

      //--------------------------------------------------------------------------------------
      // start log
      //--------------------------------------------------------------------------------------
      DateTime ax = DateTime.Now;

      // Writes a separator, the assembly version, the start timestamp and the working folder as
      // the header for this run's log.
      common.write_log("- - - - - - - - -", false);
      common.write_log("OBD diag. version:" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " Display language: ", false);

      common.write_log("- - - - - - - - -", false);
      common.write_log(ax.ToString(), false);
      common.write_log("Start of working folder:" + dxDir, false);

      //--------------------------------------------------------------------------------------
      // trial time management
      //--------------------------------------------------------------------------------------
      common.dateTimeCheck = new GestionDateHeure();

      //--------------------------------------------------------------------------------------
      // Test Person enregistered
      //--------------------------------------------------------------------------------------
      common.isRegistered = BinPerson();

      //--------------------------------------------------------------------------------------
      // start page Enregistrement
      //--------------------------------------------------------------------------------------
      if (!common.isRegistered)
      {
        //------------------------------------------------------
        // write Log File
        //------------------------------------------------------
        common.write_log("Non enregistré", false);

        //------------------------------------------------------
        // Dialog for register
        //------------------------------------------------------
        DialogEnregistrement1 box = new DialogEnregistrement1();
        // The result of the registration prompt decides whether the registration window opens.
        bool box_val;
        try
        {
          // ShowDialog returns a nullable bool; if reading Value throws, the result counts as true
          // so the registration window still opens.
          box_val = box.ShowDialog().Value;
        }
        catch
        {
          box_val = true;
        }

        if (box_val == true)
        {
          // Registration opens as a separate non-modal window through Show, and Activate brings it
          // to the front; startup does not wait for it and still navigates to the home page below.
          Registration pageNotReg = new Registration();
          pageNotReg.Show();
          pageNotReg.Activate();
        }
        else
        {
          // Cancelling only writes log lines, and the application continues to the home page
          // unregistered, so every feature gated by common.isRegistered stays locked.
          common.write_log("Bouton cancel pressé ", false);
          common.write_log("Desactivation OBD diag. ", false);
          common.write_log("Bouton cancel pressé ", false);
        }
      }
      else
      {
        //------------------------------------------------------
        // write Log File
        //------------------------------------------------------
        common.write_log("Personne enregistrée", false);
      }

      //--------------------------------------------------------------------------------------
      // première page : choix du constructeur
      //--------------------------------------------------------------------------------------
      Navigate(new Page_Accueil_Constructeurs());
    }
    /// <summary>
    /// Window closing ==================================================================================================
    /// </summary>
    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      //------------------------------------------------------
      // Exit application by bouton X
      //------------------------------------------------------
      if (common.askBeforeExit)
      {
        //------------------------------------------------------
        // Test Secret registry not modified
        //------------------------------------------------------
        Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
        bool trialMode;
        try
        {
          // Reads the value sinfo.nfo under the key sinfo.nax. A missing key makes OpenSubKey
          // return null and the call throw, and unconvertible text throws in Convert.ToBoolean;
          // both cases become false, and a missing value converts to false directly, so in each of
          // them the exit dialog is shown.
          trialMode = Convert.ToBoolean(registerKey.OpenSubKey(sinfo.nax, true).GetValue(sinfo.nfo));
        }
        catch
        {
          trialMode = false;
        }

        if (trialMode == false)
        {
          DialogExit endBox = new DialogExit();
          bool endBoxVal;
          try
          {
            // If the dialog result cannot be read it counts as confirmation, so the window still
            // closes.
            endBoxVal = endBox.ShowDialog().Value;
          }
          catch
          {
            endBoxVal = true;
          }

          if (endBoxVal == false)
          {
            // Setting e.Cancel keeps the window open, and the return skips the Shutdown call
            // below.
            e.Cancel = true;
            return;
          }
        }
      }

      //------------------------------------------------------
      // Exit application
      //------------------------------------------------------
      System.Windows.Application.Current.Shutdown();
    }
    /// <summary>
    /// A propos .................. ======================
    /// </summary>
    private void menuItem_Apropos(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // nav. menuItem A Propos
      //------------------------------------------------------
      A_Propos pageAccueil = new A_Propos();
      // The about page is pushed onto this window's journal, so Back returns to the previous page.
      NavigationService.Navigate(pageAccueil);
    }
    /// <summary>
    /// Update OBD diag scan===============================
    /// </summary>
    private void menuItem_Update_scanner(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // update scanner
      //------------------------------------------------------
      try
      {
        // Starts the file at common.updaterPath, which startup tried to delete; if no file is
        // there, Start throws and the empty catch ignores it, so the menu item does nothing
        // visible.
        System.Diagnostics.ProcessStartInfo updDxProcessInfo = new System.Diagnostics.ProcessStartInfo();
        updDxProcessInfo.FileName = common.updaterPath;
        updDxProcessInfo.CreateNoWindow = true;

        System.Diagnostics.Process updDxScan = new System.Diagnostics.Process();
        updDxScan.StartInfo = updDxProcessInfo;
        updDxScan.Start();
      }
      catch { }
    }
    /// <summary>
    /// Exit menuItem ------------------------------------------------------
    /// </summary>
    private void menuItemExit_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // Test Secret registry not modified
      //------------------------------------------------------
      if (common.askBeforeExit)
      {
        Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
        bool trialMode;
        try
        {
          // Same conversion as in the closing handler: a missing key, a missing value or
          // unreadable text gives false and leads to the exit dialog.
          trialMode = Convert.ToBoolean(registerKey.OpenSubKey(sinfo.nax, true).GetValue(sinfo.nfo));
        }
        catch
        {
          trialMode = false;
        }

        if (trialMode == false)
        {
          DialogExit endBox = new DialogExit();
          bool endBoxVal;
          try
          {
            endBoxVal = endBox.ShowDialog().Value;
          }
          catch
          {
            endBoxVal = true;
          }
          if (endBoxVal == false)
          {
            // Returning here keeps the application running; unlike the closing handler there is no
            // event to cancel.
            return;
          }
        }
      }

      //------------------------------------------------------
      // Exit
      //------------------------------------------------------
      System.Windows.Application.Current.Shutdown();
    }
    /// <summary>
    /// Menu Aide ====================================================
    /// </summary>
    private void menuItemAppLog_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // navigate to help
      //------------------------------------------------------
      string pdf = "http://obddiag.free.fr";
      // The help address is opened inside the NavigationWindow itself, so the web page replaces
      // the current page in the frame and Back can leave it.
      NavigationService.Navigate(new Uri(pdf));
    }
    /// <summary>
    /// ################ disabled trial mode#################################
    /// </summary>
    private void menuItemDisabledTrial_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
      try
      {
        // If the key sinfo.nax is absent, adjustKey is null and every DeleteValue below throws;
        // each throw is swallowed separately.
        Microsoft.Win32.RegistryKey adjustKey = registerKey.OpenSubKey(sinfo.nax, true);

        try
        {
          // Each value has its own try because DeleteValue throws when a value is missing, and one
          // missing value must not stop the deletion of the rest.
          adjustKey.DeleteValue(sinfo.nfk);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nfr);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.ndo);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nde);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.ndn);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nfo);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nff);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nfp);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nda);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.ndc);
        }
        catch { }

        try
        {
          adjustKey.DeleteValue(sinfo.nfv);
        }
        catch { }
      }
      catch { }
      // The message appears whether or not any value was actually deleted.
      MessageBox.Show("All locals messages are disable", "Disabled", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    protected bool BinPerson()
    {
      //--------------------
      // get Register Value
      //--------------------
      Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
      try
      {
        // Returns true only when the value sinfo.nnc under Software\OBD is a string exactly equal
        // to "true", matched case-sensitively. A missing key, or a value that is not a string,
        // throws and gives false; a missing value compares as null and also gives false.
        if ((string)registerKey.OpenSubKey("Software\\OBD", true).GetValue(sinfo.nnc) == "true")
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      catch
      {
        return false;
      }
    }
  }
}
