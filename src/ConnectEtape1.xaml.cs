/*
 * Connects to a vehicle ECU on a BackgroundWorker and then moves to the page that matches the
 * outcome. OnConnectClicked starts a new worker whose DoWork handler, RunConnectionAttempts, picks
 * one of three paths from the shared Variables_globales flags, runs connect routines per
 * interface, and leaves the outcome in ResultCode and NeedsDialog. OnConnectionCompleted reads
 * those two fields after DoWork returns, so they must be fully written before the worker finishes.
 * Worker code never touches controls directly; label and button changes go through
 * Dispatcher.Invoke with the SetControlText and SetButtonEnabled delegates. TryConnectProtocol
 * handles CAN probing for USBCAN_2A and fills the shared EcuCount and EcuIdentifiers from the
 * frames that come back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ProtocolType = ObdDiagScanWpf.Variables_globales.ProtocolType;
using ConnectionSettings = ObdDiagScanWpf.Variables_globales.ConnectionSettings;

namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// Reset to false by OnConnectClicked, set to true on the worker thread when a key or
        /// session step fails and the registry value does not read as true, and read on the UI
        /// thread by OnConnectionCompleted for ResultCode 1 only. Nothing in this class sets it
        /// back to false during a run, so one failed step is enough to show the dialog.
        /// </summary>
        public bool NeedsDialog;
        /// <summary>
        /// Outcome codes read by OnConnectionCompleted: 0 means the first ECU identifier could not
        /// be read and the application shuts down, 1 means connected with set-up done, 2 means no
        /// protocol answered, and 3 means more than one ECU was found. The field is not cleared
        /// when a new run starts, so each path in RunConnectionAttempts writes it before it
        /// returns.
        /// </summary>
        private short ResultCode;

        private bool IsBusy;
        /// <summary>
        /// Kept as a field rather than a local, so it holds the result of the most recent attempt
        /// across the whole search chain. On every path except manualAddrChoice it is assigned
        /// before the test near the end of RunConnectionAttempts, because both the ProtocoleManuel
        /// switch and the automatic step assign it in every case.
        /// </summary>
        private bool Connected;
        /// <summary>
        /// Replaced on each click, and only the new instance gets the DoWork and RunWorkerCompleted
        /// handlers, so each run reports only to its own completion handler.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker;

        internal Label TitleLabel;

        internal Image StatusImage;

        /// <summary>
        /// The only label the worker updates. It is always reached through Dispatcher.Invoke with
        /// SetControlText, because it belongs to the UI thread.
        /// </summary>
        internal Label StatusLabel;

        /// <summary>
        /// Enabled through SetButtonEnabled at the start of each CAN attempt in TryConnectProtocol.
        /// </summary>
        internal Button ActionButton;

        internal Label HintLabel;

        private bool componentLoaded;

        public ConnectEtape1()
        {
            // InitializeComponent must run first, because it assigns StatusLabel and the other
            // control fields used on the next line.
            InitializeComponent();
            // Concatenation calls ToString on the interface enum, so the label shows the member
            // name of InterfaceSelectionnee after the localized prefix.
            StatusLabel.Content = Localizer.ge(617575328) + Variables_globales.InterfaceSelectionnee;
        }

        /// <summary>
        /// Clears the per-run flags, then starts the search off the UI thread so the window stays
        /// responsive while adapters are probed.
        /// </summary>
        private void OnConnectClicked(object sender, RoutedEventArgs e)
        {
            NeedsDialog = false;
            IsBusy = false;
            worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += RunConnectionAttempts;
            worker.RunWorkerCompleted += OnConnectionCompleted;
            // RunWorkerAsync returns at once. RunWorkerCompleted is raised through the
            // synchronization context captured here, which is the WPF UI thread, so
            // OnConnectionCompleted can set StatusLabel without a dispatcher.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread, and the outcome is left in ResultCode for
        /// OnConnectionCompleted. There are three paths. With manualAddrChoice set, probing is skipped and the
        /// stored set-up runs at once. With ProtocoleManuel set, one attempt is made with mon_protocole_choisi as given.
        /// Otherwise the saved protocol, automatic mode and then a fixed list of protocols are
        /// tried in turn.
        /// </summary>
        private void RunConnectionAttempts(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            IsBusy = false;
            // Dispatcher.Invoke is synchronous, so each status update made with this delegate
            // blocks the worker until the UI thread has set the label text.
            var updateStatus = new ControlMessageAction(SetControlText);
            // The address already held in EcuRetenu is used as it stands. Nothing in this branch
            // writes DetectedProtocol, so the protocol tests below compare against whatever value
            // an earlier connect call or other code left there.
            if (Variables_globales.manualAddrChoice)
            {
                // Records the retained ECU in the trace before any set-up step runs, so the trace
                // shows which address the following steps used.
                Variables_globales.writeInTrace(Localizer.ge(617575986) + Variables_globales.EcuRetenu);
                var statusUpdate = new ControlMessageAction(SetControlText);
                Dispatcher.Invoke(statusUpdate, StatusLabel, Localizer.ge(617575936) + Variables_globales.EcuRetenu);
                // The DetectedProtocol value sets used by these blocks are disjoint: {9,7}, {8,6}, {4,5}, 3, 2
                // and 1. At most one set-up block runs for a given DetectedProtocol, and the per-interface
                // sequence below runs in every case.
                if (Variables_globales.DetectedProtocol == 9 | Variables_globales.DetectedProtocol == 7)
                {
                    // Each interface has its own first step: ReceiveSecurityKeyA for USBCAN_2A,
                    // InitCanExtendedSession for GODIAG_J2534, and RunBootCommands for every other
                    // interface, including both GALRAZO ones.
                    bool keyReceived;
                    switch (Variables_globales.InterfaceSelectionnee)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            keyReceived = ReceiveSecurityKeyA();
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            keyReceived = InitCanExtendedSession();
                            break;
                        default:
                            keyReceived = RunBootCommands();
                            break;
                    }

                    // The registry check and the fallback routine below run only when the first
                    // step reports failure; on success this block ends with no further calls.
                    if (keyReceived == false)
                    {
                        var registryRoot = Registry.CurrentUser;
                        bool flagSet;
                        try
                        {
                            // Any failure reads as false. If the subkey is missing, OpenSubKey
                            // returns null and GetValue throws, which reaches the catch. A missing
                            // value gives null, and Convert.ToBoolean(null) returns false. A
                            // string that is not "True" or "False" throws FormatException. Only a
                            // value that converts to true stops the dialog.
                            flagSet = Convert.ToBoolean(registryRoot.OpenSubKey(Localizer.ge(617571472)).GetValue(Localizer.ge(617575712)));
                        }
                        catch
                        {
                            flagSet = false;
                        }

                        if (flagSet == false) NeedsDialog = true;
                        // The fallback routine runs whatever the registry value was. That value
                        // only decides whether the dialog is shown later.
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                ProbeEcuResponse();
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                RunDiagnosticSequence();
                                break;
                            default:
                                ReadAdapterInfo();
                                break;
                        }

                        // Logged after the fallback routine, so the entry follows whatever that
                        // routine logs.
                        Variables_globales.Log(Localizer.ge(617575702), false);
                    }
                }

                if (Variables_globales.DetectedProtocol == 8 | Variables_globales.DetectedProtocol == 6)
                {
                    // Same layout as the block above with other routines: ReceiveSecurityKeyB,
                    // InitCanSession, or RunFallbackInit for the remaining interfaces.
                    bool sessionReady;
                    switch (Variables_globales.InterfaceSelectionnee)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            sessionReady = ReceiveSecurityKeyB();
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            sessionReady = InitCanSession();
                            break;
                        default:
                            sessionReady = RunFallbackInit();
                            break;
                    }

                    if (sessionReady == false)
                    {
                        var registryKey = Registry.CurrentUser;
                        bool optionSet;
                        try
                        {
                            // Unlike the read above, the subkey is opened with write access here.
                            // If write access is refused, OpenSubKey throws, the catch gives
                            // false, and the dialog is requested even when the stored value is
                            // true.
                            optionSet = Convert.ToBoolean(registryKey.OpenSubKey(Localizer.ge(617571472), true).GetValue(Localizer.ge(617575712)));
                        }
                        catch
                        {
                            optionSet = false;
                        }

                        if (optionSet == false) NeedsDialog = true;
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                // The fallback routines here are ScanEcuAddresses,
                                // InitiateEcuSession and ReadAdapterDetails, chosen by interface
                                // in the same way as the first step.
                                ScanEcuAddresses();
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                InitiateEcuSession();
                                break;
                            default:
                                ReadAdapterDetails();
                                break;
                        }

                        Variables_globales.Log(Localizer.ge(617575781), false);
                    }
                }

                // The | operator binds tighter than &&, so this reads as (DetectedProtocol is 4 or 5) and the
                // interface is GODIAG_J2534. Both sides of | are always evaluated, which is
                // harmless here because they are plain comparisons.
                if (Variables_globales.DetectedProtocol == 4 | Variables_globales.DetectedProtocol == 5 &&
                    Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534) InitKwpSession();
                // Protocols 3, 2 and 1 have a set-up step only on GODIAG_J2534. On any other
                // interface they go straight to the per-interface sequence below.
                if (Variables_globales.DetectedProtocol == 3 && Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534)
                    InitIso9141Session();
                if (Variables_globales.DetectedProtocol == 2 && Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534)
                    ConnectVpwScan();
                if (Variables_globales.DetectedProtocol == 1 && Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534)
                    ConnectPwmScan();
                // Runs on every interface whatever DetectedProtocol is, and always after any
                // protocol-specific set-up above.
                switch (Variables_globales.InterfaceSelectionnee)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        RunConnectSequence2();
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        RunConnectSequence();
                        break;
                    default:
                        RunConnectSequenceExtended();
                        break;
                }

                // Set to 1 whatever the set-up routines reported. Their return values decide only
                // about the dialog, never about this result.
                ResultCode = 1;
                // This return leaves before the Connected block, so on the manualAddrChoice path SaveProtocol
                // is never called and EcuCount and EcuIdentifiers are not consulted.
                return;
            }
            else
            {
                // Each search starts from an empty ECU list; only the units found by this run count.
                Variables_globales.EcuIdentifiers.Clear();
                // Reset together with the list just above, so counts from a previous run cannot
                // push the result toward ECU selection.
                Variables_globales.EcuCount = 0;
                // ProtocoleManuel takes precedence over the saved protocol and the automatic
                // chain, and neither of those is tried when it is set.
                if (Variables_globales.ProtocoleManuel)
                {
                    // The same entry is written before and after the protocol line, so each
                    // attempt shows up in the log as a framed group. Every step of the chain below
                    // repeats this pattern.
                    Variables_globales.Log(Localizer.ge(617575326), false);
                    Variables_globales.Log(Localizer.ge(617575380) + Variables_globales.mon_protocole_choisi, false);
                    Variables_globales.Log(Localizer.ge(617575326), false);
                    // The status text uses the same prefix in every step of the chain, followed by
                    // the protocol's enum name.
                    Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                    // The dispatch used by every step: USBCAN_2A goes to TryConnectProtocol,
                    // GODIAG_J2534 to RunProtocolSequence, both GALRAZO interfaces to
                    // ConnectToEcu, and any other interface to RunConnectionSequence, each with
                    // the shared ReglagesConnexion and a retry argument of 3.
                    switch (Variables_globales.InterfaceSelectionnee)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            // With ProtocoleManuel set, only the protocol already in mon_protocole_choisi is tried, with no
                            // fallback. A failure reaches the message box at the end and then the
                            // manual page.
                            Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                            break;
                        case Variables_globales.Interface.GALRAZO_Usb:
                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                            break;
                        case Variables_globales.Interface.GALRAZO_Bluetooth:
                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                            break;
                        default:
                            Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                            break;
                    }
                }
                else
                {
                    // Stays false when LoadSavedProtocol reports nothing, so the automatic chain
                    // runs. It also stays false after a saved protocol that failed.
                    var savedProtocolConnected = false;
                    // The attempt below uses mon_protocole_choisi as it stands after this call,
                    // and the log line prints that same value.
                    if (LoadSavedProtocol())
                    {
                        Variables_globales.Log(Localizer.ge(617575326), false);
                        Variables_globales.Log(Localizer.ge(617575194) + Variables_globales.mon_protocole_choisi, false);
                        Variables_globales.Log(Localizer.ge(617575326), false);
                        Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            case Variables_globales.Interface.GALRAZO_Usb:
                                Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            case Variables_globales.Interface.GALRAZO_Bluetooth:
                                Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            default:
                                Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                        }

                        // Copied so the test below can tell a successful saved-protocol attempt
                        // from one that was never made.
                        savedProtocolConnected = Connected;
                    }

                    if (savedProtocolConnected == false)
                    {
                        // Every step in this chain writes mon_protocole_choisi before its attempt. After the chain,
                        // mon_protocole_choisi holds the last protocol tried, and on success the one that answered;
                        // that is the value SaveProtocol stores. The order is CAN 11-bit 500,
                        // ISO14230 fast, ISO14230 slow, ISO9141, CAN 11-bit 250, CAN 29-bit 500,
                        // CAN 29-bit 250, J1850 VPW, J1850 PWM, then J1939.
                        Variables_globales.mon_protocole_choisi = ProtocolType.automatique;
                        Variables_globales.Log(Localizer.ge(617575326), false);
                        Variables_globales.Log(Localizer.ge(617575294) + Variables_globales.mon_protocole_choisi, false);
                        Variables_globales.Log(Localizer.ge(617575326), false);
                        Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                        // For USBCAN_2A, TryConnectProtocol with automatique reaches its default
                        // case, logs, and returns false. That USBCAN_2A attempt only sets
                        // DetectedProtocol to the numeric value of automatique, so in practice
                        // USBCAN_2A begins probing at CAN 11-bit 500.
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                            case Variables_globales.Interface.GALRAZO_Usb:
                                // Automatic mode is not attempted on either GALRAZO interface. It
                                // is logged and counted as a failure, so these interfaces go
                                // straight to the explicit protocol list.
                                Variables_globales.Log(Localizer.ge(617575257), true);
                                Connected = false;
                                break;
                            case Variables_globales.Interface.GALRAZO_Bluetooth:
                                Variables_globales.Log(Localizer.ge(617575584), true);
                                Connected = false;
                                break;
                            default:
                                Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                break;
                        }

                        if (Connected == false)
                        {
                            // Each later step runs only if every step before it failed, so the
                            // nesting depth equals the position in the list. A success at any step
                            // skips all the steps after it.
                            Variables_globales.mon_protocole_choisi = ProtocolType.CAN_11bit_500;
                            Variables_globales.Log(Localizer.ge(617575326), false);
                            Variables_globales.Log(Localizer.ge(617575665) + Variables_globales.mon_protocole_choisi, false);
                            Variables_globales.Log(Localizer.ge(617575326), false);
                            Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                            switch (Variables_globales.InterfaceSelectionnee)
                            {
                                case Variables_globales.Interface.USBCAN_2A:
                                    Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                    break;
                                case Variables_globales.Interface.GODIAG_J2534:
                                    Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                    break;
                                case Variables_globales.Interface.GALRAZO_Usb:
                                    Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                    break;
                                case Variables_globales.Interface.GALRAZO_Bluetooth:
                                    Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                    break;
                                default:
                                    Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                    break;
                            }

                            if (Connected == false)
                            {
                                // ISO14230 fast is not a CAN protocol, so on USBCAN_2A this step
                                // and every later non-CAN step end in the default case of
                                // TryConnectProtocol and return false at once.
                                Variables_globales.mon_protocole_choisi = ProtocolType.ISO14230_fast;
                                Variables_globales.Log(Localizer.ge(617575326), false);
                                Variables_globales.Log(Localizer.ge(617575660) + Variables_globales.mon_protocole_choisi, false);
                                Variables_globales.Log(Localizer.ge(617575326), false);
                                Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                switch (Variables_globales.InterfaceSelectionnee)
                                {
                                    case Variables_globales.Interface.USBCAN_2A:
                                        Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        break;
                                    case Variables_globales.Interface.GODIAG_J2534:
                                        Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        break;
                                    case Variables_globales.Interface.GALRAZO_Usb:
                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        break;
                                    case Variables_globales.Interface.GALRAZO_Bluetooth:
                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        break;
                                    default:
                                        Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        break;
                                }

                                if (Connected == false)
                                {
                                    // Tried after ISO14230 fast has failed, with the same
                                    // dispatch. Only mon_protocole_choisi and the logged entry
                                    // differ.
                                    Variables_globales.mon_protocole_choisi = ProtocolType.ISO14230_slow;
                                    Variables_globales.Log(Localizer.ge(617575326), false);
                                    Variables_globales.Log(Localizer.ge(617575631) + Variables_globales.mon_protocole_choisi, false);
                                    Variables_globales.Log(Localizer.ge(617575326), false);
                                    Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                    switch (Variables_globales.InterfaceSelectionnee)
                                    {
                                        case Variables_globales.Interface.USBCAN_2A:
                                            Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                            break;
                                        case Variables_globales.Interface.GODIAG_J2534:
                                            Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                            break;
                                        case Variables_globales.Interface.GALRAZO_Usb:
                                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                            break;
                                        case Variables_globales.Interface.GALRAZO_Bluetooth:
                                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                            break;
                                        default:
                                            Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                            break;
                                    }

                                    if (Connected == false)
                                    {
                                        Variables_globales.mon_protocole_choisi = ProtocolType.ISO9141;
                                        Variables_globales.Log(Localizer.ge(617575326), false);
                                        Variables_globales.Log(Localizer.ge(617575466) + Variables_globales.mon_protocole_choisi, false);
                                        Variables_globales.Log(Localizer.ge(617575326), false);
                                        Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                        // Unlike the other steps, this one has no USBCAN_2A
                                        // routine: USBCAN_2A goes through
                                        // RunConnectionSequence with the ELM interfaces.
                                        if (Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GALRAZO_Usb | Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GALRAZO_Bluetooth)
                                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        else if (Variables_globales.InterfaceSelectionnee != Variables_globales.Interface.GODIAG_J2534)
                                            Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                        else
                                            Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);

                                        // With ISO9141 failed, the chain goes back to CAN at 250
                                        // with 11-bit identifiers. On USBCAN_2A this is the next
                                        // step that can succeed after CAN 11-bit 500.
                                        if (Connected == false)
                                        {
                                            Variables_globales.mon_protocole_choisi = ProtocolType.CAN_11bit_250;
                                            Variables_globales.Log(Localizer.ge(617575326), false);
                                            Variables_globales.Log(Localizer.ge(617575429) + Variables_globales.mon_protocole_choisi, false);
                                            Variables_globales.Log(Localizer.ge(617575326), false);
                                            Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                            switch (Variables_globales.InterfaceSelectionnee)
                                            {
                                                case Variables_globales.Interface.USBCAN_2A:
                                                    Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                    break;
                                                case Variables_globales.Interface.GODIAG_J2534:
                                                    Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                    break;
                                                case Variables_globales.Interface.GALRAZO_Usb:
                                                // Stacking the two GALRAZO labels gives the same
                                                // dispatch as the separate cases used in the other
                                                // steps.
                                                case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                    Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                    break;
                                                default:
                                                    Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                    break;
                                            }

                                            if (Connected == false)
                                            {
                                                // CAN 29-bit 500 uses the 29-bit filter pair and
                                                // request header in TryConnectProtocol on USBCAN_2A.
                                                Variables_globales.mon_protocole_choisi = ProtocolType.CAN_29bit_500;
                                                Variables_globales.Log(Localizer.ge(617575326), false);
                                                Variables_globales.Log(Localizer.ge(617575520) + Variables_globales.mon_protocole_choisi, false);
                                                Variables_globales.Log(Localizer.ge(617575326), false);
                                                Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                                switch (Variables_globales.InterfaceSelectionnee)
                                                {
                                                    case Variables_globales.Interface.USBCAN_2A:
                                                        Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                        break;
                                                    case Variables_globales.Interface.GODIAG_J2534:
                                                        Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                        break;
                                                    case Variables_globales.Interface.GALRAZO_Usb:
                                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                        break;
                                                    case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                        break;
                                                    default:
                                                        Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                        break;
                                                }

                                                if (Connected == false)
                                                {
                                                    // Last CAN step of the chain. On USBCAN_2A, a
                                                    // failure here leaves only the three non-CAN steps,
                                                    // which TryConnectProtocol rejects.
                                                    Variables_globales.mon_protocole_choisi = ProtocolType.CAN_29bit_250;
                                                    Variables_globales.Log(Localizer.ge(617575326), false);
                                                    Variables_globales.Log(Localizer.ge(617575491) + Variables_globales.mon_protocole_choisi, false);
                                                    Variables_globales.Log(Localizer.ge(617575326), false);
                                                    Dispatcher.Invoke(updateStatus, StatusLabel, Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                                    switch (Variables_globales.InterfaceSelectionnee)
                                                    {
                                                        case Variables_globales.Interface.USBCAN_2A:
                                                            Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                            break;
                                                        case Variables_globales.Interface.GODIAG_J2534:
                                                            Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                            break;
                                                        case Variables_globales.Interface.GALRAZO_Usb:
                                                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                            break;
                                                        case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                            Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                            break;
                                                        default:
                                                            Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                            break;
                                                    }

                                                    if (Connected == false)
                                                    {
                                                        Variables_globales.mon_protocole_choisi = ProtocolType.SAEJ1850_VPW;
                                                        Variables_globales.Log(Localizer.ge(617575326), false);
                                                        Variables_globales.mon_protocole_choisi = ProtocolType.SAEJ1850_VPW;
                                                        Variables_globales.Log(Localizer.ge(617575326), false);
                                                        // Here the protocol line is logged after both
                                                        // repeated entries rather than between them, so this
                                                        // step's group looks different in the log from the
                                                        // steps above.
                                                        Variables_globales.Log(Localizer.ge(617575870) + Variables_globales.mon_protocole_choisi, false);
                                                        Dispatcher.Invoke(updateStatus, StatusLabel,
                                                            Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                                        switch (Variables_globales.InterfaceSelectionnee)
                                                        {
                                                            case Variables_globales.Interface.USBCAN_2A:
                                                                Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                                break;
                                                            case Variables_globales.Interface.GODIAG_J2534:
                                                                Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                                break;
                                                            case Variables_globales.Interface.GALRAZO_Usb:
                                                                Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                                break;
                                                            case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                                Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                                break;
                                                            default:
                                                                Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion, 3);
                                                                break;
                                                        }

                                                        if (Connected == false)
                                                        {
                                                            // J1850 PWM is tried only after VPW has failed. On
                                                            // USBCAN_2A it is rejected without any traffic.
                                                            Variables_globales.mon_protocole_choisi = ProtocolType.SAEJ1850_PWM;
                                                            Variables_globales.Log(Localizer.ge(617575326), false);
                                                            Variables_globales.Log(Localizer.ge(617575833) + Variables_globales.mon_protocole_choisi, false);
                                                            Variables_globales.Log(Localizer.ge(617575326), false);
                                                            Dispatcher.Invoke(updateStatus, StatusLabel,
                                                                Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                                            switch (Variables_globales.InterfaceSelectionnee)
                                                            {
                                                                case Variables_globales.Interface.USBCAN_2A:
                                                                    Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion,
                                                                        3);
                                                                    break;
                                                                case Variables_globales.Interface.GODIAG_J2534:
                                                                    Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion,
                                                                        3);
                                                                    break;
                                                                case Variables_globales.Interface.GALRAZO_Usb:
                                                                    Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion,
                                                                        3);
                                                                    break;
                                                                case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                                    Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion,
                                                                        3);
                                                                    break;
                                                                default:
                                                                    Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi, Variables_globales.ReglagesConnexion,
                                                                        3);
                                                                    break;
                                                            }

                                                            if (Connected == false)
                                                            {
                                                                Variables_globales.Log(Localizer.ge(617575326), false);
                                                                // J1939 is the last entry. If it fails, Connected
                                                                // stays false and the method falls through to the
                                                                // message box and ResultCode 2.
                                                                Variables_globales.mon_protocole_choisi = ProtocolType.SAEJ1939;
                                                                Variables_globales.Log(Localizer.ge(617575326), false);
                                                                Variables_globales.Log(Localizer.ge(617575924) +
                                                                                       Variables_globales.mon_protocole_choisi, false);
                                                                Dispatcher.Invoke(updateStatus, StatusLabel,
                                                                    Localizer.ge(617575226) + Variables_globales.mon_protocole_choisi);
                                                                switch (Variables_globales.InterfaceSelectionnee)
                                                                {
                                                                    case Variables_globales.Interface.USBCAN_2A:
                                                                        Connected = TryConnectProtocol(Variables_globales.mon_protocole_choisi,
                                                                            Variables_globales.ReglagesConnexion, 3);
                                                                        break;
                                                                    case Variables_globales.Interface.GODIAG_J2534:
                                                                        Connected = RunProtocolSequence(Variables_globales.mon_protocole_choisi,
                                                                            Variables_globales.ReglagesConnexion, 3);
                                                                        break;
                                                                    case Variables_globales.Interface.GALRAZO_Usb:
                                                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi,
                                                                            Variables_globales.ReglagesConnexion, 3);
                                                                        break;
                                                                    case Variables_globales.Interface.GALRAZO_Bluetooth:
                                                                        Connected = ConnectToEcu(Variables_globales.mon_protocole_choisi,
                                                                            Variables_globales.ReglagesConnexion, 3);
                                                                        break;
                                                                    default:
                                                                        Connected = RunConnectionSequence(Variables_globales.mon_protocole_choisi,
                                                                            Variables_globales.ReglagesConnexion, 3);
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // True only when the last attempt made succeeded, and mon_protocole_choisi then names
            // the protocol that answered, which is the value stored and shown below.
            if (Connected)
            {
                // Saved on every successful path, including ProtocoleManuel, so a manual choice
                // that answers becomes the saved protocol for later runs.
                SaveProtocol(Variables_globales.mon_protocole_choisi);
                // Stores the enum member name as text, not the numeric value held in
                // DetectedProtocol.
                Variables_globales.ChoixDuVehicule.NomProtocole = Variables_globales.mon_protocole_choisi.ToString();
                // EcuCount of 0 and EcuCount of 1 both take this path. EcuIdentifiers[0] is then read, and an empty or
                // null EcuIdentifiers lands in the catch, which sets ResultCode 0 and leads to shutdown. An
                // EcuCount above 1 skips the set-up below and sends the user to ConnectSelectEcu with
                // ResultCode 3.
                if (Variables_globales.EcuCount <= 1)
                {
                    try
                    {
                        // For example, one accepted frame whose identifier string has 5 characters
                        // raises EcuCount to 1 but adds nothing to EcuIdentifiers, so this read
                        // throws and the run ends with ResultCode 0.
                        Variables_globales.EcuRetenu = Variables_globales.EcuIdentifiers[0];
                    }
                    catch
                    {
                        ResultCode = 0;
                        Variables_globales.Log(Localizer.ge(617575894), false);
                        // Returning here skips all set-up steps, so no session routine runs after
                        // a failed identifier read.
                        return;
                    }

                    // This is the same set-up as the manualAddrChoice path near the top, run here after a
                    // successful search with DetectedProtocol as the connect call left it.
                    if (Variables_globales.DetectedProtocol == 9 | Variables_globales.DetectedProtocol == 7)
                    {
                        // This block repeats the first-step logic of the manualAddrChoice path for
                        // the ECU found by the search.
                        bool keyOk;
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                keyOk = ReceiveSecurityKeyA();
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                keyOk = InitCanExtendedSession();
                                break;
                            default:
                                keyOk = RunBootCommands();
                                break;
                        }

                        if (keyOk == false)
                        {
                            var userRoot = Registry.CurrentUser;
                            bool settingOn;
                            try
                            {
                                settingOn = Convert.ToBoolean(userRoot.OpenSubKey(Localizer.ge(617571472)).GetValue(Localizer.ge(617575712)));
                            }
                            catch
                            {
                                settingOn = false;
                            }

                            if (settingOn == false) NeedsDialog = true;
                            switch (Variables_globales.InterfaceSelectionnee)
                            {
                                case Variables_globales.Interface.USBCAN_2A:
                                    ProbeEcuResponse();
                                    break;
                                case Variables_globales.Interface.GODIAG_J2534:
                                    RunDiagnosticSequence();
                                    break;
                                default:
                                    ReadAdapterInfo();
                                    break;
                            }

                            // Here the log call passes true, where the matching call on the
                            // manualAddrChoice path passes false.
                            Variables_globales.Log(Localizer.ge(617575702), true);
                        }
                    }

                    if (Variables_globales.DetectedProtocol == 8 | Variables_globales.DetectedProtocol == 6)
                    {
                        bool sessionOk;
                        switch (Variables_globales.InterfaceSelectionnee)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                sessionOk = ReceiveSecurityKeyB();
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                sessionOk = InitCanSession();
                                break;
                            default:
                                sessionOk = RunFallbackInit();
                                break;
                        }

                        if (sessionOk == false)
                        {
                            var userKey = Registry.CurrentUser;
                            bool enabled;
                            try
                            {
                                // As on the manualAddrChoice path, this second registry read opens
                                // the subkey with write access, while the first one does not.
                                enabled = Convert.ToBoolean(userKey.OpenSubKey(Localizer.ge(617571472), true)
                                    .GetValue(Localizer.ge(617575712)));
                            }
                            catch
                            {
                                enabled = false;
                            }

                            if (enabled == false) NeedsDialog = true;
                            switch (Variables_globales.InterfaceSelectionnee)
                            {
                                case Variables_globales.Interface.USBCAN_2A:
                                    ScanEcuAddresses();
                                    break;
                                case Variables_globales.Interface.GODIAG_J2534:
                                    InitiateEcuSession();
                                    break;
                                default:
                                    ReadAdapterDetails();
                                    break;
                            }

                            Variables_globales.Log(Localizer.ge(617575781), false);
                        }
                    }

                    // Precedence groups this as (4 or 5) and GODIAG_J2534, the same as the
                    // matching test on the manualAddrChoice path.
                    if (Variables_globales.DetectedProtocol == 4 | Variables_globales.DetectedProtocol == 5 &&
                        Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534) InitKwpSession();
                    if (Variables_globales.DetectedProtocol == 3 &&
                        Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534) InitIso9141Session();
                    if (Variables_globales.DetectedProtocol == 2 &&
                        Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534) ConnectVpwScan();
                    if (Variables_globales.DetectedProtocol == 1 &&
                        Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GODIAG_J2534) ConnectPwmScan();
                    // Runs after any protocol-specific set-up, just as the manualAddrChoice path
                    // does before it returns.
                    switch (Variables_globales.InterfaceSelectionnee)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            RunConnectSequence2();
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            RunConnectSequence();
                            break;
                        default:
                            RunConnectSequenceExtended();
                            break;
                    }

                    ResultCode = 1;
                    return;
                }

                // Reached only when EcuCount is 2 or more. EcuRetenu is left unchanged here,
                // because choosing an ECU from the list is left to ConnectSelectEcu.
                ResultCode = 3;
                return;
            }

            // MessageBox.Show blocks the worker thread until the user closes the box, so the
            // completion handler and its navigation run only afterwards.
            MessageBox.Show(Localizer.ge(617576113), Localizer.ge(617576158), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            ResultCode = 2;
        }

        /// <summary>
        /// The outcome comes only from ResultCode and NeedsDialog, not from the event arguments.
        /// </summary>
        private void OnConnectionCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The label is reset before any navigation or shutdown, so it no longer shows the last
            // protocol tried.
            StatusLabel.Content = Localizer.ge(617576032);
            // Only the values 0 to 3 are handled. Any other value leaves the user on this page
            // with no message.
            switch (ResultCode)
            {
                case 0:
                    MessageBox.Show(Localizer.ge(617576018), Localizer.ge(617576158), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Shutdown runs after the message box closes, because MessageBox.Show blocks
                    // until then.
                    Application.Current.Shutdown();
                    break;

                case 1:
                    if (NeedsDialog)
                    {
                        var dialog = new DialogFlowControl();
                        // ShowDialog blocks until the dialog closes. Its result does not affect
                        // the step below, so ConnectEtape2 is opened in either case.
                        bool dialogResult = dialog.ShowDialog().Value;
                    }

                    // Cleared before ConnectEtape2 is created, so that page and later code see a
                    // live connection rather than demo mode.
                    Variables_globales.DemoMode = false;
                    var nextPage = new ConnectEtape2();
                    // NavigationService is available only while the page is hosted in a navigation
                    // container such as a Frame or NavigationWindow.
                    NavigationService.Navigate(nextPage);
                    break;

                case 2:
                    // No protocol answered, so the user is sent to choose a protocol by hand.
                    var manualPage = new ConnectManuel();
                    NavigationService.Navigate(manualPage);
                    break;

                case 3:
                    var selectEcuPage = new ConnectSelectEcu();
                    NavigationService.Navigate(selectEcuPage);
                    break;
            }
        }

        /// <summary>
        /// Called through Dispatcher.Invoke from the worker, so it runs on the UI thread. The cast
        /// accepts only a Label and throws InvalidCastException for any other control. Every shown
        /// caller passes StatusLabel.
        /// </summary>
        private void SetControlText(Control control, string text)
        {
            ((Label) control).Content = text;
        }

        /// <summary>
        /// The target of the BusyFlagUpdate delegate. It must run on the UI thread, so the worker
        /// calls it through Dispatcher.Invoke.
        /// </summary>
        private void SetButtonEnabled(bool enabled)
        {
            ActionButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Applies to CAN protocols only. It configures the adapter for the requested rate and
        /// identifier width, reads the frames that come back, and records accepting units in EcuCount
        /// and EcuIdentifiers.
        /// </summary>
        private bool TryConnectProtocol(ProtocolType protocol, ConnectionSettings settings, int retries)
        {
            // Never reassigned, so the found |= frameAccepted line below always sets found to true
            // once a frame is accepted.
            var frameAccepted = true;
            // DetectedProtocol is written before the protocol is checked, so it holds this protocol's numeric
            // value even when the default case rejects it. The DetectedProtocol tests in RunConnectionAttempts
            // compare against whatever the last connect call left here.
            Variables_globales.DetectedProtocol = (int) protocol;
            var busyUpdate = new BusyFlagUpdate(SetButtonEnabled);
            IsBusy = false;
            // Synchronous invoke: the button is enabled on the UI thread before the attempt goes
            // on.
            Dispatcher.Invoke(busyUpdate, true);
            var statusUpdate = new ControlMessageAction(SetControlText);
            Dispatcher.Invoke(statusUpdate, StatusLabel, Localizer.ge(617576331) + protocol);
            // The channel is zeroed before configuration, because it is passed to Envoyer and
            // LireTrames below.
            CanAdapter.canal = 0;
            // Only the four CAN protocols are set up here. Each case sets the rate, a filter code
            // and mask pair, the protocol name and the request header before sending.
            switch (protocol)
            {
                case ProtocolType.CAN_11bit_500:
                    Variables_globales.DetectedProtocolName = Localizer.ge(617576422);
                    // Both 11-bit cases use this same code and mask pair and differ only in the
                    // rate given to configurer_can.
                    var filterCode = 4244635648u;
                    var filterMask = 14680064u;
                    Variables_globales.configurer_can(500, filterCode, filterMask);
                    // The request header depends only on identifier width: both 11-bit cases set
                    // one value, and both 29-bit cases set another.
                    Variables_globales.EnteteRequetes = Localizer.ge(617576394);
                    Variables_globales.Log(Localizer.ge(617576240), true);
                    break;

                case ProtocolType.CAN_11bit_250:
                    Variables_globales.DetectedProtocolName = Localizer.ge(617576195);
                    filterCode = 4244635648u;
                    filterMask = 14680064u;
                    Variables_globales.configurer_can(250, filterCode, filterMask);
                    Variables_globales.EnteteRequetes = Localizer.ge(617576394);
                    Variables_globales.Log(Localizer.ge(617576240), true);
                    break;

                case ProtocolType.CAN_29bit_500:
                    // Both 29-bit cases share this filter pair. As with 11-bit, only the rate
                    // argument differs.
                    filterCode = 3336013824u;
                    filterMask = 2040u;
                    Variables_globales.configurer_can(500, filterCode, filterMask);
                    Variables_globales.DetectedProtocolName = Localizer.ge(617576295);
                    Variables_globales.EnteteRequetes = Localizer.ge(617576267);
                    Variables_globales.Log(Localizer.ge(617576628), true);
                    break;

                case ProtocolType.CAN_29bit_250:
                    filterCode = 3336013824u;
                    filterMask = 2040u;
                    Variables_globales.configurer_can(250, filterCode, filterMask);
                    Variables_globales.DetectedProtocolName = Localizer.ge(617576582);
                    Variables_globales.EnteteRequetes = Localizer.ge(617576267);
                    Variables_globales.Log(Localizer.ge(617576628), true);
                    break;

                default:
                    // The rejection is logged with the protocol name between two localized parts.
                    // Nothing is sent, and EcuCount and EcuIdentifiers are left unchanged.
                    Variables_globales.Log(Localizer.ge(617576682) + protocol + Localizer.ge(617576649), false);
                    return false;
            }

            // One request goes out on the channel zeroed above, using the device type and index
            // already held by CanAdapter.
            CanAdapter.Envoyer(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, Localizer.ge(617576486));
            Variables_globales.Log(Localizer.ge(617576466) + Variables_globales.EnteteRequetes + Localizer.ge(617576551), true);
            CanAdapter.CanFrame[] frames;
            // The frame count comes back as an unsigned value. The loop below compares it with an
            // int index, and both are widened to long for the comparison.
            var frameCount = CanAdapter.LireTrames(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out frames, 1000u);
            Variables_globales.Log(Localizer.ge(617576528) + frameCount, false);
            if (frameCount == 0u)
            {
                // With no frames, nothing is logged per frame and the ECU list is not touched, so
                // the search moves on to the next protocol.
                return false;
            }

            // found becomes true only when connectionValide accepts a frame, so frames that none accepts make
            // this attempt fail and the search moves on to the next protocol.
            var found = false;
            // Iterates up to frameCount rather than frames.Length, so LireTrames must return an
            // array with at least frameCount entries.
            for (var i = 0; i < frameCount; i++)
            {
                // The format string comes from Localizer, so the length of this text, and with it
                // the length switch below, depends on that format.
                var line = frames[i].Identifiant.ToString(Localizer.ge(617576525));
                line = line + Localizer.ge(617576884) +
                       frames[i].Longueur.ToString(Localizer.ge(617576892)) + Localizer.ge(617576875);
                // This loop honours Longueur and is used only to build the log line. The payload
                // loop below ignores Longueur.
                for (var j = 0; j < frames[i].Longueur; j++)
                {
                    line = line + Localizer.ge(617571137) +
                           frames[i].Donnees[j].ToString(Localizer.ge(617576892));
                }

                Variables_globales.Log(line, false);
                // Formatted again with the same format, so it equals the start of the log line and
                // is what gets stored in EcuIdentifiers.
                string identifier = frames[i].Identifiant.ToString(Localizer.ge(617576525));
                string payload = string.Empty;
                // Bytes Donnees[1] to Donnees[6] are read whatever Longueur says, so Donnees must always hold at least
                // 7 entries. For example, a frame with Longueur of 3 still yields six payload bytes.
                for (var k = 0; k < 6; k++)
                {
                    payload = payload +
                              frames[i].Donnees[k + 1].ToString(Localizer.ge(617576892)) +
                              Localizer.ge(617576851);
                }

                // TrimEnd with no argument removes trailing white space only, so the last
                // separator is dropped only if it is white space.
                payload = payload.TrimEnd();
                Variables_globales.Log(Localizer.ge(617576859) + payload, false);
                // StoreKeyBlock runs for every frame, whether or not connectionValide accepts it.
                StoreKeyBlock(payload, 0);
                // connectionValide is a shared flag read here once per frame after StoreKeyBlock.
                // This method never writes it.
                if (Variables_globales.connectionValide)
                {
                    // found never goes back to false, so one accepted frame is enough for the
                    // attempt to succeed, however many others are rejected.
                    found |= frameAccepted;
                    Variables_globales.Log(Localizer.ge(617576947), false);
                    // EcuCount goes up before the length switch below. An identifier of any length
                    // other than 3 or 8 still counts in EcuCount but adds nothing to EcuIdentifiers, so EcuCount can be
                    // larger than EcuIdentifiers.Count.
                    Variables_globales.EcuCount++;
                    switch (identifier.Length)
                    {
                        case 3:
                            // A 3-character identifier is stored whole.
                            Variables_globales.EcuIdentifiers.Add(identifier);
                            break;

                        case 8:
                            // Keeps the last two characters of an 8-character identifier:
                            // Substring(6, 2) takes the characters at positions 6 and 7, counting
                            // from zero.
                            Variables_globales.EcuIdentifiers.Add(identifier.Substring(6, 2));
                            break;

                        default:
                            // The unit is counted but has no stored identifier, which makes
                            // EcuIdentifiers[0] fail later if it is the only unit found.
                            Variables_globales.Log(Localizer.ge(617576932), false);
                            break;
                    }
                }
                else
                {
                    // Rejected frames are logged but change neither EcuCount nor EcuIdentifiers.
                    Variables_globales.Log(Localizer.ge(617576896), false);
                }
            }

            // EcuCount was cleared once before the search, and a failed attempt cannot add to it.
            // The count seen by the caller therefore comes from the successful attempt.
            return found;
        }
    }
}
