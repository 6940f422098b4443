/*
 * Main diagnostic menu page. It animates a bouncing progress bar with a timer, clears the
 * navigation history so it becomes the root page, and shades the buttons for modes the vehicle
 * reports as unsupported, using flags in common. Each feature button first checks
 * common.isRegistered and, when it is false, shows a notice and opens the registration window
 * instead of navigating. Unsupported freeze, pending and permanent modes first show an explanation
 * the user can decline. Clearing DTCs and the CAN monitor hand over to external executables
 * started with the shared port, speed and protocol settings, then shut this application down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObdDiagScanWpf
{
  /// <summary>
  /// Logique d'interaction pour MenuPrincipal.xaml
  /// </summary>
  public sealed partial class MenuPrincipal : System.Windows.Controls.Page
  {
    /// <summary>
    /// A new timer is created each time the Loaded event fires; the bar's direction is kept in
    /// _forward.
    /// </summary>
    DispatcherTimer progressbarTimer;
    /// <summary>
    /// Direction of the bar animation: true while it rises toward 100, false while it falls toward
    /// 0.
    /// </summary>
    bool _forward = true;

    public MenuPrincipal()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Page Loaded----------------------------------------------
    /// </summary>
    private void MenuPrincipalPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      //------------------------------------------------------
      // start Timer
      //------------------------------------------------------
      progressbarTimer = new DispatcherTimer();
      // Ticks every 200 ms on the UI thread, so Timer_Tick can update the progress bar directly.
      // At 5 per tick a sweep from 0 to 100 takes 20 ticks, about 4 seconds.
      progressbarTimer.Tick += new EventHandler(Timer_Tick);
      progressbarTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
      progressbarTimer.Start();

      //------------------------------------------------------
      // page Principal Nav; Exiting each time to other page
      //------------------------------------------------------
      while (NavigationService.CanGoBack)
      {
        // Removing every back entry puts this menu at the bottom of the journal, so Back cannot
        // return to earlier pages from here.
        NavigationService.RemoveBackEntry();
      }

      //------------------------------------------------------
      // colour for exit from the menu diagnostic
      //------------------------------------------------------
      if (!common.freezeSupported)
      {
        // A Snow background marks the freeze frame button when the mode is unsupported; the button
        // stays enabled, and its click handler shows an explanation first.
        btOBii.Background = System.Windows.Media.Brushes.Snow;
      }
      if (!common.pendingSupported)
      {
        btOBiii.Background = System.Windows.Media.Brushes.Snow;
      }
      if (!common.permanentSupported)
      {
        btEp.Background = System.Windows.Media.Brushes.Snow;
      }
    }
    //------------------------------------------------------
    // page Principal Nav
    //------------------------------------------------------
    private void Timer_Tick(object sender, EventArgs e)
    {
      // The bar bounces between 0 and 100. From 95 a tick adds 5 to reach 100; the next tick sees
      // 100 and flips _forward without moving the bar; after that the value falls by 5 per tick
      // until 0 flips the direction back.
      if (_forward)
      {
        switch (_forward)
        {
          case true:
            if (progressBar.Value < 100)
            {
              progressBar.Value += 5;
            }
            else
            {
              _forward = false;
            }
            break;
        }
      }
      else
      {
        if (progressBar.Value > 0)
        {
          progressBar.Value -= 5;
        }
        else
        {
          _forward = true;
        }
      }
      // Makes WPF re-evaluate the CanExecute state of its commands on every tick.
      System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
    /// <summary>
    /// bouton monitoring sensor OBD........ ----------------------------------
    /// </summary>
    private void btOBFreeze_Click(object sender, RoutedEventArgs e)
    {
      // This registration gate is repeated in every feature handler: an unregistered user gets a
      // notice and a non-modal registration window, and the method returns without navigating.
      if (common.isRegistered == false)
      {
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      Page_Monitor paSensOBD = new Page_Monitor();
      NavigationService.Navigate(paSensOBD);
    }
    /// <summary>
    /// bouton lire le DTC..... ------------------------------------------------
    /// </summary>
    private void btReadedDTC_Click(object sender, RoutedEventArgs e)
    {
      if (common.isRegistered == false)
      {
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      Page_DTC pageDFC = new Page_DTC();
      NavigationService.Navigate(pageDFC);
    }
    /// <summary>
    /// bouton Effacer le DTC -------------------------------------------------
    /// </summary>
    private void btClearDTC_Click(object sender, RoutedEventArgs e)
    {
      if (common.isRegistered == false)
      {
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      //------------------------------------------------------
      // dialog with users for clear DTC
      //------------------------------------------------------
      if (MessageBox.Show("All DTC, PID $01 (MIL), PID $41, FSS, VIN, PIDs with actual values, PIDs values and DTC freeze frame PIDs values will be lost. And you will have to relaunch the motor in order to end the mode ($04), OK?", "Clear DFC", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
      {
        try
        {
          // ---------------------------------------------------------------------------------
          // test heurefin of your trial time
          common.logMode("[Mode $04]");
          // Logs the mode and runs the trial time check before the launch; an exception from these
          // steps or from starting the process lands in the catch below, which shows the error
          // message.
          common.dateTimeCheck.compareHeures();
          // ---------------------------------------------------------------------------------

          //------------------------------------------------------
          // path OBD diag.
          //------------------------------------------------------
          ProcessStartInfo procClr = new ProcessStartInfo
          {
            //------------------------------------------------------
            // Program
            //------------------------------------------------------
            FileName = @"ObdMiniBt.exe",

            //------------------------------------------------------
            // working directory
            //------------------------------------------------------
            WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),

            //------------------------------------------------------
            // arguments
            //------------------------------------------------------
            Arguments = common.comPort + " -speed " + common.comSpeed.ToString()
          };
          // Starts the helper program with arguments such as "COM3 -speed 38400" when comPort is
          // COM3 and comSpeed is 38400; the returned Process is not used further.
          System.Diagnostics.Process minObd = System.Diagnostics.Process.Start(procClr);
          // Clearing askBeforeExit before Shutdown lets the main window's closing handler skip its
          // confirmation dialog, so the handover closes without a prompt.
          common.askBeforeExit = false;

          //------------------------------------------------------
          // Exit application
          //------------------------------------------------------
          System.Windows.Application.Current.Shutdown();
        }
        catch
        {
          MessageBox.Show("Error starting ObdMiniBt. Please verify that the ObdMiniBt program is in the OBD diag.'s folder.", "Clear DFC", MessageBoxButton.OK
          , MessageBoxImage.Error);
        }
      }
    }
    /// <summary>
    /// bouton CAN monitor -----------------------------------------------------
    /// </summary>
    private void btCanMonitor_Click(object sender, RoutedEventArgs e)
    {
      if (common.isRegistered == false)
      {
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      //------------------------------------------------------
      // CAN monitor not available
      //------------------------------------------------------
      if (!common.canMonitorAllowed)
      {
        DialogCanMonitor canBox = new DialogCanMonitor("CAN monitor", "The CAN monitor is not available.", true);
        // The dialog only informs: its result is not used, and the handler returns either way.
        bool canBoxVal = canBox.ShowDialog().Value;
        return;
      }

      //------------------------------------------------------
      // only CAN protocols 6 to 10
      //------------------------------------------------------
      if (common.protocolNumber != 6 && common.protocolNumber != 7 && common.protocolNumber != 8 && common.protocolNumber != 9 && common.protocolNumber != 10)
      {
        // Only protocol numbers 6, 7, 8, 9 and 10 get past this check; any other value, including
        // 0, ends here after the dialog.
        DialogCanMonitor protocolBox = new DialogCanMonitor("CAN monitor", "The CAN monitor works only with the CAN protocols 6 to 10.", false);
        bool protocolBoxVal = protocolBox.ShowDialog().Value;
        return;
      }

      // The box offers only an OK button, and closing it also returns OK, so the user cannot
      // decline at this point.
      if (MessageBox.Show("OBD diag. will be closed and the CAN monitor will be started, OK?", "Clear DFC", MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
      {
        try
        {
          common.logMode("[CAN monitor]");
          common.dateTimeCheck.compareHeures();

          //------------------------------------------------------
          // program, working directory and arguments
          //------------------------------------------------------
          ProcessStartInfo procCan = new ProcessStartInfo();
          procCan.FileName = @"ObdCanMonitor.exe";
          procCan.WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
          // Example: COM5, speed 115200 and protocol 6 over Bluetooth give "COM5 -speed 115200
          // -protocol 6 -bt". Any connectionMethod other than exactly "Bt", including null,
          // appends "-usb" instead.
          procCan.Arguments = common.comPort + " -speed " + common.comSpeed.ToString() + " -protocol " + common.protocolNumber.ToString();
          if (common.connectionMethod == "Bt")
          {
            procCan.Arguments = procCan.Arguments + " -bt";
          }
          else
          {
            procCan.Arguments = procCan.Arguments + " -usb";
          }
          // askBeforeExit is left unchanged here, so the closing handler's confirmation check
          // still applies; a failed launch is swallowed and the page stays open.
          System.Diagnostics.Process.Start(procCan);

          //------------------------------------------------------
          // Exit application
          //------------------------------------------------------
          System.Windows.Application.Current.Shutdown();
        }
        catch { }
      }
    }
    /// <summary>
    /// bouton Freeze.. ODB -----------------------------------------------------
    /// </summary>
    private void btPresentFreeze_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // dialog for presentation Freeze
      //------------------------------------------------------
      if (common.freezeSupported == false)
      {
        // When freeze frames are unsupported this explanation comes first: No leaves the menu,
        // while Yes continues to the registration check and to the page even though the mode is
        // unsupported.
        if (MessageBox.Show("The Freeze frame data is registered in order to associate this data to a DTC only if it is a DTC that caused the light up of the \"CheckEngine\" MIL indicator. In all other cases, and in particular if it is a DTC corresponding to a temporary driving failure (not causing the glow of the " + '\u0022' + "Check engine" + '\u0022' + " indicator), the DTC is detected but the associated Freeze frame data are not not registered. To consult this data, the \"Check Engine\" MIL indicator must therefore light up at least once. This means that the defects detected in several driving cycles can not be associated with data frame Freeze as soon as one of these cycles is not the cause of the light up of the MIL indicator.", "Clear DFC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          return;
        }
      }

      //------------------------------------------------------
      // present Func. OBD Freeze
      //------------------------------------------------------
      if (common.isRegistered == false)
      {
        // Registration is checked after the explanation, so an unregistered user can see both
        // messages before being turned away.
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      Page_Freeze pageOBDFreeze = new Page_Freeze();
      NavigationService.Navigate(pageOBDFreeze);
    }
    /// <summary>
    /// bouton Pending DTC....... ------------------------
    /// </summary>
    private void btPending_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // dialog for presentation DTC temporary
      //------------------------------------------------------
      if (common.pendingSupported == false)
      {
        // Same pattern for pending DTCs: No cancels, and Yes proceeds even though the mode was
        // reported unsupported.
        if (MessageBox.Show("With a complete failure detection cycle (main aggregates are expected to be completely active) no malfunction has been detected on the first driving cycle.\nDuring this driving cycle, a MDF was detected on the next driving cycle. Pending DTC are driving cycles reporting DTCs that occurred on a previous driving cycle. The final DTCs could be considered as a historical indication of a potential malfunction if DTCs are intermittent or unconfirmed.", "Clear DFC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          return;
        }
      }

      //------------------------------------------------------
      // present DTC temporary
      //------------------------------------------------------
      if (common.isRegistered == false)
      {
        // Same registration gate as the other feature buttons.
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      Page_DTC_unconfirmed pageUnconfirmedDTC = new Page_DTC_unconfirmed();
      NavigationService.Navigate(pageUnconfirmedDTC);
    }
    /// <summary>
    /// bouton DTC permanent...... ------------------------
    /// </summary>
    private void btDTCpermanent_Click(object sender, RoutedEventArgs e)
    {
      //------------------------------------------------------
      // dialog for presentation DTC permanent
      //------------------------------------------------------
      if (common.permanentSupported == false)
      {
        // Same pattern for permanent DTCs: the explanation shows only when the mode is
        // unsupported, and declining it leaves the menu.
        if (MessageBox.Show("A counter for DTC (permanent fault code) is stored in the ECU to count the number of driving cycles since the last DTC detection, causing the MIL indicator to light up. The DFC counter repositions at zero every time the detection conditions of this DFC occur during a driving cycle. Permanent defects of a system are the defects on which the lighting of the MIL has occurred during at least a driving cycle and which by being repeated during each driving cycle have not created the extinction of the MIL since the DFC is always detected if it is in the current fault count mode (confirmed fault). The permanent fault code is erased as soon as the ECU fully validates (3 driving phases according to the WWH-OBD standard) that the fault no longer exists.", "Clear DFC", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
          return;
        }
      }

      //------------------------------------------------------
      // present DTC permanent
      //------------------------------------------------------
      if (common.isRegistered == false)
      {
        // Same registration gate as the other feature buttons.
        MessageBox.Show("This option is reserved for registered members.", System.Windows.Forms.Application.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

        Registration pageRegistration = new Registration();
        pageRegistration.Show();
        pageRegistration.Activate();

        return;
      }

      DTC_permanent pageDTCpermanent = new DTC_permanent();
      NavigationService.Navigate(pageDTCpermanent);
    }
  }
}
