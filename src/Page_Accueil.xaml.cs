/*
 * Connection method selection page. The user picks USB or Bluetooth, and the choice is held in
 * commodeMethod and shown by the button colours. The constructor restores an earlier choice from
 * the registry only when both the stored method and an auto-open flag are present. The connect
 * button loads method entries from the SQLite file next to the entry assembly into
 * common.methodList, writes the choice (and the auto-open flag when requested) back to the
 * registry, and navigates to the first USB or Bluetooth step page.
 */
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdDiagScanWpf
{
  /// <summary>
  /// Logique d'interaction pour Page_Accueil.xaml
  /// </summary>
  public sealed partial class Page_Accueil : System.Windows.Controls.Page
  {
    /// <summary>
    /// Yellow marks the chosen method's button, and white marks the other one.
    /// </summary>
    private SolidColorBrush selectedButtonColor = new SolidColorBrush(Colors.Yellow);
    private SolidColorBrush unselectedButtonColor = new SolidColorBrush(Colors.White);
    /// <summary>
    /// Method chosen on this page, "Usb" or "Bt". It stays empty until a button is clicked or a
    /// stored choice is restored, and while it is empty the connect handler navigates nowhere.
    /// </summary>
    private string commodeMethod = string.Empty;

    delegate void OutputEventHandler(System.Windows.Controls.Control sender, string msg);

    public Page_Accueil()
    {
      InitializeComponent();
      btUsb.Background = unselectedButtonColor;
      btBt.Background = unselectedButtonColor;

      common.connectionMethod = Method_UsbBt_COM();
      // The non-short-circuit | always evaluates both sides, so the auto-open flag is read every
      // time. If the stored method is missing or the flag is unset, both buttons stay white and
      // the user has to pick.
      if (string.IsNullOrEmpty(common.connectionMethod) | !Method_YesNo_Bt_COMAutoOpen())
      {
        common.write_log("Start for choice method communication", false);
        return;
      }

      common.write_log("Read last method connection in the registry: " + common.connectionMethod, false);
      string com = common.connectionMethod;
      // Only the exact texts "Usb" and "Bt" restore a choice; any other stored text leaves
      // commodeMethod empty.
      if (com == "Usb")//==========================================================================
      {
        commodeMethod = "Usb";
        btSearchCOM.IsEnabled = true;
        btUsb.Background = selectedButtonColor;
        btBt.Background = unselectedButtonColor;
      }
      else if (com == "Bt")//==========================================================================
      {
        commodeMethod = "Bt";
        btSearchCOM.IsEnabled = true;
        btBt.Background = selectedButtonColor;
        btUsb.Background = unselectedButtonColor;
      }
      else
      {
        btBt.Background = unselectedButtonColor;
        btUsb.Background = unselectedButtonColor;
        common.write_log("Not Read last  method connection in the registry: ", false);
      }
    }
    /// <summary>
    /// ################# open SQLite database file
    /// </summary>
    private bool OpenSQLiteSoftMake()
    {
      bool ret = false;

      try
      {
        //------------------------------------------------------
        // open sqlite file
        //------------------------------------------------------
        string connectionString = "Data Source=";
        // The directory is kept in common.appDirectory, and the database file is looked up next to
        // the entry assembly.
        common.appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        common.sqlConnection = new SQLiteConnection(connectionString + common.appDirectory + "//OBDdiagIo.sqlite");

        //------------------------------------------------------
        // prepare SQL command
        //------------------------------------------------------
        common.sqlCommand = new SQLiteCommand();
        // Rows are read in ascending order of At and appended to whatever common.methodList
        // already holds, so clicking connect again adds the same rows a second time.
        common.sqlCommand.CommandText = "SELECT * FROM Canapevitesse ORDER BY At ASC";
        common.sqlCommand.Connection = common.sqlConnection;
        common.sqlConnection.Open();

        //------------------------------------------------------
        // read SQL table line by line
        //------------------------------------------------------
        common.sqlReader = common.sqlCommand.ExecuteReader();
        while (common.sqlReader.Read())
        {
          //------------------------------------------------------
          // SQLite columns
          // read SQL variables
          //------------------------------------------------------
          common.MethodEntry SQLread;
          SQLread = default(common.MethodEntry);

          // GetString throws on a NULL Name or Data; the method then returns false through the
          // catch, and rows appended before that stay in the list.
          SQLread.name = common.sqlReader.GetString(common.sqlReader.GetOrdinal("Name"));
          SQLread.data = common.sqlReader.GetString(common.sqlReader.GetOrdinal("Data"));

          //------------------------------------------------------
          // Add data in Collections
          //------------------------------------------------------
          common.methodList.Add(SQLread);
        }
        // Only the reader is closed; the connection stays open in common.sqlConnection.
        common.sqlReader.Close();
        ret = true;
      }
      catch
      {
        ret = false;
      }

      return ret;
    }
    /// <summary>
    /// bouton connection...click
    /// </summary>
    private void btSearchCOM_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // open SQLite database file
      //------------------------------------------------------
      if (OpenSQLiteSoftMake())
      {
        common.write_log("Method SQL Database read OK", false);
      }
      else
      {
        common.write_log("Method SQL Database read Error", false);

        //------------------------------------------------------
        // load page Erreur SQLite infos
        //------------------------------------------------------
        Erreur_SQLite pageOBDErrSQLite = new Erreur_SQLite();
        // When the database fails to load, the error page is shown and nothing is written to the
        // registry.
        NavigationService.Navigate(pageOBDErrSQLite);
        return;
      }

      //------------------------------------------------------
      // write in registry method connection
      //------------------------------------------------------
      Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
      try
      {
        Microsoft.Win32.RegistryKey obdKey = registerKey.OpenSubKey("Software\\OBD", true);
        if (obdKey == null)
        {
          // Software\OBD is created when absent, so the first run can store the choice; sinfo.ndo
          // receives commodeMethod, which Method_UsbBt_COM reads back at the next start.
          obdKey = registerKey.CreateSubKey("Software\\OBD");
        }
        obdKey.SetValue(sinfo.ndo, commodeMethod);
      }
      catch { }
      finally
      {
        // registerKey is the HKCU root; it is fetched again below before the optional second
        // write.
        registerKey.Close();
      }

      //------------------------------------------------------
      // YesNo... for automatic open of the link with the ECU
      //------------------------------------------------------
      if (btYesNoMethodConnectedAuto.IsChecked == true)
      {
        registerKey = Microsoft.Win32.Registry.CurrentUser;
        try
        {
          Microsoft.Win32.RegistryKey obdKey = registerKey.OpenSubKey("Software\\OBD", true);
          if (obdKey == null)
          {
            obdKey = registerKey.CreateSubKey("Software\\OBD");
          }
          // Stores the text "true" under sinfo.nfr. An unchecked box leaves any earlier value in
          // place, so auto-open stays enabled once set.
          obdKey.SetValue(sinfo.nfr, "true");
        }
        catch { }
        finally
        {
          registerKey.Close();
        }
      }

      //------------------------------------------------------
      // read Method
      //------------------------------------------------------
      string com = commodeMethod;
      // If neither method has been chosen, nothing navigates, even though the database was loaded
      // and the registry was written.
      if (com == "Usb")
      {
        common.write_log("-------------------", false);
        common.write_log("USB method Launched", false);
        common.write_log("-------------------", false);

        //------------------------------------------------------
        // Method USB page
        //------------------------------------------------------
        UsbEtape0 pageEtapeUSB = new UsbEtape0();
        NavigationService.Navigate(pageEtapeUSB);
      }
      else if (com == "Bt")
      {
        common.write_log("-------------------", false);
        common.write_log("Bt method Launched", false);
        common.write_log("-------------------", false);

        //------------------------------------------------------
        // Method Bt page
        //------------------------------------------------------
        BluetoothEtape0 pageEtapeBt = new BluetoothEtape0();
        NavigationService.Navigate(pageEtapeBt);
      }
    }
    /// <summary>
    /// method USBn COMn...click ----------------------------------
    /// </summary>
    private void btUsb_Click(object sender, RoutedEventArgs e)
    {
      commodeMethod = "Usb";
      // The label shows the picked method; selection is kept in commodeMethod, not in the label.
      labApplication.Content = "Usb";
      btUsb.Background = selectedButtonColor;
      btBt.Background = unselectedButtonColor;
      btSearchCOM.IsEnabled = true;
    }
    /// <summary>
    /// Method Bt...click=----------------------------------------------
    /// </summary>
    private void btBt_Click(object sender, RoutedEventArgs e)
    {
      commodeMethod = "Bt";
      labApplication.Content = "Bt";
      btUsb.Background = unselectedButtonColor;
      btBt.Background = selectedButtonColor;
      btSearchCOM.IsEnabled = true;
    }
    /// <summary>
    /// On Start
    /// </summary>
    private void Page_Method_Com_Loaded(object sender, RoutedEventArgs e)
    {
    }
    /// <summary>
    /// write Labelm
    /// </summary>
    private void write_Method_com(System.Windows.Controls.Control c, string s)
    {
      ((System.Windows.Controls.Label)c).Content = s;
    }
    /// <summary>
    /// return read connction
    /// </summary>
    protected string Method_UsbBt_COM()
    {
      Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
      try
      {
        // A missing key makes OpenSubKey return null and the call throw, which gives an empty
        // string; a missing value returns null, which the constructor's IsNullOrEmpty also treats
        // as unset.
        return (string)registerKey.OpenSubKey("Software\\OBD", true).GetValue(sinfo.ndo);
      }
      catch
      {
        return string.Empty;
      }
    }
    /// <summary>
    /// return read connction
    /// </summary>
    protected bool Method_YesNo_Bt_COMAutoOpen()
    {
      string com;
      Microsoft.Win32.RegistryKey registerKey = Microsoft.Win32.Registry.CurrentUser;
      try
      {
        com = (string)registerKey.OpenSubKey("Software\\OBD", true).GetValue(sinfo.nfr);
      }
      catch
      {
        com = string.Empty;
      }
      // Any non-empty text, even "false", counts as auto-open enabled.
      if (string.IsNullOrEmpty(com))
      {
        return false;
      }

      return true;
    }
  }
}
