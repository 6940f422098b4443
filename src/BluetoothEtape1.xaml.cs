/*
 * Lets the user pick a serial port, probes candidate ports for an OBD adapter, then opens the
 * working connection and identifies the adapter family. GetPortInfo fills the combo box with
 * cleaned system port names and preselects the port remembered in the current user's registry.
 * StartScanningPorts builds the candidate list from the checked radio button and hands it to a
 * BackgroundWorker, while a DispatcherTimer animates the progress bar. The worker calls
 * TryConnectPort on each candidate at 9600 baud until one replies with "ELM", sending label
 * updates to the UI thread as it goes. Back on the UI thread, the completion handler saves that
 * port, reopens it through the shared obd2conn at 38400 baud, and lets SelectAdapterInterface set
 * the global AutoInterface before navigating on.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Threading;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour BluetoothEtape1.xaml
    /// </summary>
    public sealed partial class BluetoothEtape1 : Page
    {

        /// <summary>
        /// System port names after the 'i' cleanup in GetPortInfo; an all-ports scan probes this
        /// array directly.
        /// </summary>
        string[] PortNames;
        /// <summary>
        /// Candidates for the current scan, rebuilt in StartScanningPorts from the checked radio
        /// button and read by worker_DoWork on the background thread.
        /// </summary>
        string[] PortNamesToConnect;
        /// <summary>
        /// Set by TryConnectPort to "COM" plus the parsed number once the number parses, so after a
        /// successful scan it names the port that answered, since the scan stops there.
        /// </summary>
        public string ConnectedPortName = "";
        /// <summary>
        /// The candidate string as listed, saved to the registry on success so the next GetPortInfo
        /// can preselect it.
        /// </summary>
        string PortItem = "";

        /// <summary>
        /// A new worker and a new timer are created on every scan; DTimer is stopped in
        /// worker_RunWorkerCompleted.
        /// </summary>
        BackgroundWorker worker;
        DispatcherTimer DTimer;

        #region contructors

        public BluetoothEtape1()
        {
            InitializeComponent();
        }

        #endregion

        #region My events

        /// <summary>
        /// Fills the port list and picks the default scan mode; both early exits leave
        /// ConnectButton disabled, so no scan can start without a port list.
        /// </summary>
        private void GetPortInfo(object sender, RoutedEventArgs e)
        {
            ConnectButton.IsEnabled = true;
            PortComboBox.Items.Clear();
            PortTextBox.Text = Variables_globales.ScanTxt;
            string PortoBluetoothMemorise;
            try
            {
                PortNames = SerialPort.GetPortNames();
                if (PortNames.Length == 0)
                {
                    ConnectButton.IsEnabled = false;
                    MessageBox.Show(Variables_globales.NoBluetooth, Variables_globales.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                    OnThreadRunning();
                    return;
                }
                else
                {
                  Variables_globales.Log("BluetoothPortsDetected:", false);
                  int comCounter = 0;
                  foreach (string s in PortNames)
                  {
                    comCounter++;
                    // Replace turns every 'i' into a space and Trim removes only the ends, so
                    // "COM5i" becomes "COM5" while "COMi5" becomes "COM 5"; TryConnectPort's
                    // number parse accepts that inner whitespace.
                    string s2 = s.Replace('i', ' ').Trim();
                    Variables_globales.Log("[" + comCounter.ToString() + "]" + s + "|" + s2, false);
                    PortComboBox.Items.Add(s2);
                  }
                  // The first detected port is the default selection until a remembered port
                  // overrides it below.
                  PortComboBox.SelectedIndex = 0;
                  // The same cleanup is applied to PortNames itself so an all-ports scan probes
                  // the names shown in the combo box.
                  for (int i = 0; i < PortNames.Length; i++)
                  {
                    PortNames[i] = PortNames[i].Replace('i', ' ').Trim();
                  }
                }
            }
            catch
            {
                // A failure while listing ports is handled like an empty list, except that no
                // message box is shown.
                ConnectButton.IsEnabled = false;
                OnThreadRunning();
                return;
            }
            Variables_globales.Log("RegistryBluetoothRead:", false);
            RegistryKey rk = Registry.CurrentUser;
            try
            {
              // A missing key makes OpenSubKey return null, and a missing value makes GetValue
              // return null; either case makes a later call throw, and the catch turns that into
              // an empty string.
              PortoBluetoothMemorise = (string)rk.OpenSubKey(Variables_globales.k_registrykey, true).GetValue(Variables_globales.k_pong);
              //Replacement filtre faux i qui correspond au point i de la grande police arial du port en chine.
              PortoBluetoothMemorise = PortoBluetoothMemorise.Replace('i', ' ').Trim();
            }
            catch
            {
              PortoBluetoothMemorise = string.Empty;
            }
            if (string.IsNullOrEmpty(PortoBluetoothMemorise))
            {
                InfoLabel.Content = Variables_globales.NoEarlierConnect;
                AllPortsRadio.IsChecked = true;
            }
            else
            {
                // The remembered port is preselected only if it is still among the detected ports;
                // otherwise the user is told and an all-ports scan is proposed.
                if (PortComboBox.Items.Contains(PortoBluetoothMemorise))
                {
                    int i = 0;
                    // Items.Contains has already passed, so this search always stops on a matching
                    // index before reaching Count.
                    for (; i < PortComboBox.Items.Count; i++)
                    {
                        if (PortComboBox.Items[i].ToString() == PortoBluetoothMemorise)
                        {
                            break;
                        }
                    }
                    PortComboBox.SelectedIndex = i;//on le selectionne
                    InfoLabel.Content = Variables_globales.LastConnect + PortoBluetoothMemorise;
                    SelectedPortRadio.IsChecked = true;
                    SelectedPortRadio.Content = Variables_globales.Stand;
                }
                else
                {
                    InfoLabel.Content = Variables_globales.Diagnostic8;
                    AllPortsRadio.IsChecked = true;
                }
            }
        }

        private void StartScanningPorts(object sender, RoutedEventArgs e)
        {
            ConnectButton.IsEnabled = false;
            // Each checked radio button sets the candidate list; the manual choice takes the text
            // box verbatim and leaves its parsing to TryConnectPort.
            if (SelectedPortRadio.IsChecked == true)
            {
                PortNamesToConnect = new string[1];
                PortNamesToConnect[0] = PortComboBox.SelectedItem as string;
            }
            if (ManualPortRadio.IsChecked == true) { PortNamesToConnect = new string[1]; PortNamesToConnect[0] = PortTextBox.Text; }
            if (AllPortsRadio.IsChecked == true) { PortNamesToConnect = PortNames; }

            // A 200 ms tick drives OnShowProgressBar on the UI thread for as long as the scan
            // runs.
            DTimer = new DispatcherTimer();
            DTimer.Tick += new EventHandler(OnShowProgressBar);
            DTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            DTimer.Start();

            // Create the background worker
            worker = new BackgroundWorker();
            // DoWork runs on a pool thread, while RunWorkerCompleted is raised back on the UI
            // thread because the worker is started from it, so only the completion handler may
            // touch controls directly.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Fire up the background thread and call the DoWork event handler
            worker.RunWorkerAsync();
        }
        
        #endregion

        #region My Functions
        private void OnThreadRunning()
        {
        }

        /// <summary>
        /// Try to connect to the port with those configurations
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public bool TryConnectPort(string portName)
        {
            // Runs on the worker thread. It returns true only when the port opens at 9600 baud,
            // accepts "ati" and replies within about a second with text containing "ELM". Label
            // updates go through Dispatcher.Invoke, which blocks until the label is set.
            bool bResultatDIdentification;
            string comNumberString = string.Empty;

            comNumberString = string.Empty;
            // Wraps ChangeBluetoothStatus so that Dispatcher.Invoke can call it with the label and
            // the message.
            LabelUpdater connectDelegate = new LabelUpdater(ChangeBluetoothStatus);

            //on find le port com dans le sring portname à partir du Port detecté en 4eme caractère, ex com 12
            SerialPort serialPort = new SerialPort();
            int b;
            try
            {
                try
                {
                  // The result is discarded; the call throws for names shorter than three
                  // characters, which sends control straight to the fallback with an empty number
                  // string.
                  portName.Substring(0, 3);
                  // Everything after the first three characters is taken as the port number:
                  // "COM12" gives "12", which parses to 12.
                  comNumberString = portName.Substring(3, portName.Length - 3);
                  b = Convert.ToInt16(comNumberString);
                }
                catch
                {
                  try
                  {
                    // The fallback drops the last character and retries: "COM12x" gives "12x",
                    // which fails, then "12", which gives 12. An empty number string makes
                    // Substring throw, so the port is refused.
                    b = Convert.ToInt16(comNumberString.Substring(0, comNumberString.Length - 1));
                  }
                  catch
                  {
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortRefuse);
                    Variables_globales.Log(portName + Variables_globales.PortRefuse, false);
                    return false;
                  }
                }
                // Set before the port is opened, so it holds the number of the last port probed.
                ConnectedPortName = "COM" + b.ToString();//pas necessaire de revenir au 4eme caractère on teste le portname écran
                serialPort.PortName = "COM" + b.ToString();//pas necessaire de revenir au 4eme caractère on teste le portname écran
                // Probe speed only; the working connection later opens the same port at 38400.
                serialPort.BaudRate = 9600;

                try
                {
                    serialPort.Open();
                    // Bounds WriteLine at one second; a write timeout lands in the catch below and
                    // refuses the port.
                    serialPort.WriteTimeout = 1000;
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortOverTime + portName + Variables_globales.PortOpened);
                    Variables_globales.Log(portName + Variables_globales.PortOverTime + portName + Variables_globales.PortOpened, false);
                    // With NewLine set to a carriage return, WriteLine sends "ati" followed by
                    // "\r".
                    serialPort.NewLine = Convert.ToString('\r');
                }
                catch
                {
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortError);
                    Variables_globales.Log(portName + Variables_globales.PortRefuse, false);
                    return false;
                }
                //on va vérifier si l'on a un obd

                try
                {
                    serialPort.WriteLine("ati");
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortResetSearch);
                    Variables_globales.Log(portName + Variables_globales.PortResetSearch, false);
                }
                catch
                {
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.RadioMeasuringN);
                    Variables_globales.Log(portName +Variables_globales.RadioMeasuringN, false);
                    return false;
                }

                //4 6 2012 V2.4 mis un delai d'attente de 1 seconde 1000 ms..
                Thread.Sleep(1000);

                string sReceivedChaine;
                
                // ReadExisting does not wait, so the one-second pause before it is what gives the
                // adapter time to reply; a slower reply reads as empty and the port is skipped.
                sReceivedChaine = serialPort.ReadExisting();
                if (string.IsNullOrEmpty(sReceivedChaine))//c'est vide on s'en va en cherchant sur un autre port com
                {
                    bResultatDIdentification = false;
                    this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortEmpty);
                    Variables_globales.Log(portName + Variables_globales.PortEmpty, false);
                }
                else
                {
                  // Any reply containing "ELM" is accepted. bCommonBluetooth is set true here and
                  // false on any other non-empty reply; an empty reply leaves it unchanged.
                  if (sReceivedChaine.Contains("ELM"))// on a trouvé le port et un obd qui repond en grommelant quelque chose
                  {
                      bResultatDIdentification = true;
                      Variables_globales.bCommonBluetooth = true;
                      this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortConnect);
                      Variables_globales.Log(portName + Variables_globales.PortConnect, false);
                  }
                  else//sinon ici connexion normale mais le port est occupé par un autre, pas bon, on cherche on ailleurs.
                  {
                      Variables_globales.bCommonBluetooth = false;
                      bResultatDIdentification = false;
                      this.Dispatcher.Invoke(connectDelegate, InfoLabel, portName + Variables_globales.PortResponse);
                      Variables_globales.Log(portName + Variables_globales.PortResponse, false);
                  }
                }
                return bResultatDIdentification;
            }
            finally
            {
                // The finally block runs on every return path, including the refusals, so each
                // probed port is closed before the next candidate or openConnection opens a port.
                serialPort.Close();
                serialPort.Dispose();
            }
        }        

        #endregion

        #region UpdateProgressBar
        /// <summary>
        /// Affecte le ProgressBar a la variation d'intensité barre de progression d'animation
        /// </summary>
        private void OnShowProgressBar(object sender, EventArgs e)
        {
            // Bounces between 0 and 100 in steps of 5. Reaching a bound costs one tick to flip
            // direction, so each sweep takes 21 ticks, about 4.2 s at 200 ms.
            if (ProgressAscending)
            {
                if (ScanProgressBar.Value < 100)
                {
                    ScanProgressBar.Value = ScanProgressBar.Value + 5;
                }
                else
                {
                    ProgressAscending = false;
                }
            }
            else
            {
                if (ScanProgressBar.Value > 0)
                {
                    ScanProgressBar.Value = ScanProgressBar.Value - 5;
                }
                else
                {
                    ProgressAscending = true;
                }
            }
            // Asks WPF to re-evaluate the CanExecute state of commands on each tick.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Matches LabelUpdater; every call in this class passes InfoLabel, so the cast to Label
        /// holds.
        /// </summary>
        private void ChangeBluetoothStatus(Control uControl, string info)
        {
            (uControl as Label).Content = info;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Direction of the progress animation, kept across ticks and across scans.
        /// </summary>
        public bool ProgressAscending = true;
        /// <summary>
        /// Signature that Dispatcher.Invoke uses to update InfoLabel from the worker thread.
        /// </summary>
        private delegate void LabelUpdater(Control AppControl, string message);
        #endregion

        #region bolean connection
        /// <summary>
        /// Written by worker_DoWork and read in worker_RunWorkerCompleted, which runs only after
        /// DoWork has returned.
        /// </summary>
        bool bConnectPort = false;
        #endregion

        #region code for threads
        /// <summary>
        /// Probes candidates in order and stops at the first success, so PortItem and
        /// ConnectedPortName then refer to the same port; if none succeeds, bConnectPort holds the
        /// false from the last probe.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            PortItem = "";

            for (int i = 0; i < PortNamesToConnect.Length; i++)
            {
                PortItem = PortNamesToConnect[i];
                bConnectPort = TryConnectPort(PortItem.Trim());
                if (bConnectPort)
                {
                    break;
                }
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            RegistryKey Optionsu = Registry.CurrentUser;
            DTimer.Stop();
            ScanProgressBar.Value = 100;
            ScanProgressBar.IsEnabled = false;
            if (bConnectPort == true)
            {
                Variables_globales.portCOM = ConnectedPortName;
                // Speed of the working connection, which differs from the 9600 baud used to probe.
                Variables_globales.Baudrate5 = 38400;
                StatusLabel.Content = Variables_globales.DiagnosticO;
                //Collect the user information for later use
                try
                {
                  // CreateSubKey opens the key or creates it, so saving also works when
                  // GetPortInfo found nothing stored.
                  Optionsu.CreateSubKey(Variables_globales.k_registrykey).SetValue(Variables_globales.k_pong, PortItem);
                }
                catch
                {
                    MessageBox.Show(Variables_globales.RegistryBluetoothErr, Variables_globales.Attentionp, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Allows up to five attempts, each after a 500 ms sleep on the UI thread, during
                // which the window cannot repaint; any exception inside the try counts as one
                // failed attempt.
                int timeout = 0;
                while (true)
                {
                    System.Threading.Thread.Sleep(500);
                    // dans tout les cas on essai de se connecter une derniere fois
                    try
                    {
                        Variables_globales.obd2conn.openConnection(ConnectedPortName, 38400);
                        Variables_globales.Log(Variables_globales.PortBTStationConnectTry, false);

                        SelectAdapterInterface();
                        
                        ConnectEtape1 ConnectEtape1 = new ConnectEtape1();
                        NavigationService.Navigate(ConnectEtape1);
                        break;
                    }
                    catch
                    {
                        timeout++;
                        // After the fifth failure, about 2.5 s of waiting in total, the user is
                        // warned and taken back.
                        if (timeout >= 5)
                        {
                            this.StatusLabel.Content = Variables_globales.RetryDevice;
                            Variables_globales.Log(Variables_globales.PortBTStationConnectErr, false);
                            MessageBox.Show(Variables_globales.RetryDevice, Variables_globales.Attentionp, MessageBoxButton.OK, MessageBoxImage.Error);
                            NavigationService.GoBack();
                            break;
                        }
                    }
                }
            }
            else
            {
                // No candidate answered: the button is re-enabled, the problem dialog is shown
                // modally, and the page navigates back once it closes.
                ConnectButton.IsEnabled = true;
                StatusLabel.Content = Variables_globales.MDDSwifiNotFind;
                DTimer.Stop();
                DialogBluetoothProblem monform = new DialogBluetoothProblem();
                monform.ShowDialog();
                NavigationService.GoBack();
            }
        }

        protected void SelectAdapterInterface()
        {
            // Identifies the adapter on the open obd2conn in up to two request rounds. "STN1170"
            // in the first round wins, then "SMPSCOMWIFI25" in the second; otherwise the ELM
            // fallback applies. Each round sends "ate1" and then sendRequest, which fills
            // RequestPhysicalInterface.
            Variables_globales.obd2conn.sendCommand("ate1");
            Variables_globales.Log("ate1", true);
            // The count is passed by reference; the loop below uses whatever value sendRequest
            // leaves in it.
            Variables_globales.RequestNbrInterfaces = 2;//obd et obd arm stn1170
            Variables_globales.RequestPhysicalInterfacesAvailable = Variables_globales.obd2conn.sendRequest(out Variables_globales.RequestPhysicalInterface, ref Variables_globales.RequestNbrInterfaces, Variables_globales.Minimum_ReqTouch, false);
            Variables_globales.Log("BTStationRead:RequestPhysicalInterfacesAvailable[" + Variables_globales.RequestPhysicalInterfacesAvailable.ToString(), false);
            Variables_globales.Log("BTStationRead:RequestNbrInterfaces[" + (Variables_globales.RequestNbrInterfaces).ToString(), false);
            // Checks every returned response; the first one containing "STN1170" decides the
            // interface and ends the method.
            for (int i = 0; i < Variables_globales.RequestNbrInterfaces; i++)
            {
                Variables_globales.Log("BTStationRead:Interface[" + i.ToString() + "]NbrRetry[" + Variables_globales.RequestPhysicalInterface[i].NbreEssaiReceptionTrame.ToString() + "]InterfaceResponse[" + Variables_globales.RequestPhysicalInterface[i].Reponse, true);
                if (Variables_globales.RequestPhysicalInterface[i].Reponse.Contains("STN1170"))
                {
                    string message = Variables_globales.CrLfStation;
                    Variables_globales.Warning(message);
                    Variables_globales.AutoInterface = Variables_globales.Interface.STN_Bluetooth_16bits;
                    if (Variables_globales.StaticWifi())
                        Variables_globales.Log(Variables_globales.StopScanFound, false);
                    else
                        Variables_globales.Log(Variables_globales.StopScanFound + Variables_globales.StopScanNotFound, false);
                    return;
                }
            }
            // The second round is a fresh request with the count reset to 2, because the first
            // round may have changed it.
            Variables_globales.obd2conn.sendCommand("ate1");
            Variables_globales.Log("ate1", true);
            Variables_globales.RequestNbrInterfaces = 2;
            Variables_globales.RequestPhysicalInterfacesAvailable = Variables_globales.obd2conn.sendRequest(out Variables_globales.RequestPhysicalInterface, ref Variables_globales.RequestNbrInterfaces, Variables_globales.Minimum_ReqTouch, false);
            Variables_globales.Log("BTStationRead:RequestPhysicalInterfacesAvailable[" + Variables_globales.RequestPhysicalInterfacesAvailable.ToString(), false);
            Variables_globales.Log("BTStationRead:RequestNbrInterfaces[" + (Variables_globales.RequestNbrInterfaces).ToString(), false);

            for (int i = 0; i < Variables_globales.RequestNbrInterfaces; i++)
            {
                Variables_globales.Log("BTStationRead:Interface[" + i.ToString() + "]NbrRetry[" + Variables_globales.RequestPhysicalInterface[i].NbreEssaiReceptionTrame.ToString() + "]InterfaceResponse[" + Variables_globales.RequestPhysicalInterface[i].Reponse, true);
                if (Variables_globales.RequestPhysicalInterface[i].Reponse.Contains("SMPSCOMWIFI25"))
                {
                    // Default version kept when the response cannot be parsed.
                    Variables_globales.galraZoVersion = new Version("0.0.0.0");
                    System.StringSplitOptions cbDeoptions = System.StringSplitOptions.RemoveEmptyEntries;
                    char[] cbDesParticule = { ' ', '\t' };
                    try
                    {

                        string[] strListString = Variables_globales.RequestPhysicalInterface[i].Reponse.Split(cbDesParticule, cbDeoptions);

                        Variables_globales.galraZoVersion = new Version(strListString[1]);
                        Variables_globales.Log("BTStationVersion:[" + Variables_globales.galraZoVersion, false);
                        Variables_globales.galraZoDate = strListString[2];
                        Variables_globales.Log("BTStationDate:[" + Variables_globales.galraZoDate, false);
                    }
                    catch
                    {
                        Variables_globales.galraZoVersion = new Version("0.0.0.0");
                    }
                    int major = Variables_globales.galraZoVersion.Major;

                    switch (major)
                    {
                        case 0://c'est de la 0.1.0.9 normal il faut etre en 4.0.0.032 ou plus
                            Variables_globales.Warning(Variables_globales.StopScanOBDARMZero);
                            break;
                        case 4:
                            //chercher dans le fichier courant la version obtenue.
                            Variables_globales.Warning(Variables_globales.StopScanOBDARMOk);
                            if (Variables_globales.SoftwareVersion2 == null)
                            {
                                Variables_globales.Log(Variables_globales.VersionSmpmLogin, false);
                                break;
                            }
                            if ((Variables_globales.galraZoVersion.CompareTo(Variables_globales.SoftwareVersion2)) < 0)
                            {
                                Variables_globales.Log("UpdateInterfaceOBDSTB", false);
                                DialogGalraZoUpdate monupdate = new DialogGalraZoUpdate();
                                Boolean resultat = monupdate.ShowDialog().Value;
                            }
                            else
                            {
                                Variables_globales.Log(Variables_globales.StopScanOBDARMSttbFound, false);
                            }
                            break;
                        default:
                            Variables_globales.Warning(Variables_globales.StopScanOBDARMOther);
                            break;
                    }
                    // Every major version ends as GALRAZO_Bluetooth; the switch only chooses the
                    // warning.
                    Variables_globales.AutoInterface = Variables_globales.Interface.GALRAZO_Bluetooth;
                    if (Variables_globales.StaticWifi())
                        Variables_globales.Log(Variables_globales.StopScanFound, false);
                    else
                        Variables_globales.Log(Variables_globales.StopScanFound + Variables_globales.StopScanNotFound, false);
                    return;
                }
            }
            // Neither marker was found in either round, so the adapter is treated as a plain ELM.
            Variables_globales.Warning(Variables_globales.StopScanOBD);
            Variables_globales.AutoInterface = Variables_globales.Interface.ELM_Bluetooth_8bits;
            if (Variables_globales.StaticWifi())
                Variables_globales.Log(Variables_globales.StopScanFound, false);
            else
                Variables_globales.Log(Variables_globales.StopScanFound + Variables_globales.StopScanNotFound, false);
        }

        #endregion

    }
}
