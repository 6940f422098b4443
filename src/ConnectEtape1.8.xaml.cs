/*
 * Runs the first connection step of a WPF page. When the page loads, a BackgroundWorker opens the
 * adapter held in ConnectData.vci and searches for answering ECUs and their protocol. It then
 * reads supported-PID bitmaps and identification answers, and picks the next page. Code on the
 * worker thread posts status text to lbStatus through Dispatcher.Invoke and leaves its outcome in
 * etape. RunWorkerCompleted reads etape on the UI thread to shut down or to navigate to step 2,
 * the manual page or the ECU selection page. Most adapter exchanges set ConnectData.nbMsg, send a
 * StringTable command, receive into ConnectData.returndataOBDIdRtn and log; each exchange
 * overwrites these shared statics.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ObdDiagScanWpf
{
    public sealed partial class ConnectEtape1 : Page
    {
        /// <summary>
        /// StartInit sets this to true only when a CAN fallback (XInitCan11 or XSetCan29) runs
        /// while the ATForceSegmentation registry value is absent or false. RunWorkerCompleted then
        /// shows DialogFlowControl before moving to step 2. pageloaded clears it before each worker
        /// run, so the value read at completion comes from that run.
        /// </summary>
        public bool flowcontrol;            // true if flow control active
        /// <summary>
        /// StartInit writes this on the worker thread and RunWorkerCompleted reads it on the UI
        /// thread. BackgroundWorker raises the completed event only after DoWork returns, so the
        /// value read is the last one StartInit assigned. pageloaded does not reset it. A run that
        /// returns before assigning it therefore leaves the previous value, which on a fresh page
        /// is the default 0, the shutdown case.
        /// </summary>
        private short etape;                // 0:closing, 1:next_step_ok, 2:next_step_manual, 3:next_step_select_ecu
        /// <summary>
        /// Holds the result of SI_KWP2000 for the real-connection branch of StartInit. It is
        /// assigned and tested there and nowhere else on this page.
        /// </summary>
        private bool initOk;                // true if the communication init succeeded
        /// <summary>
        /// pageloaded creates a new instance on each call. DoWork runs StartInit on a thread-pool
        /// thread. Because RunWorkerAsync is called from the UI thread, the completion handler
        /// comes back to that thread.
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// Matches setLabelText. The worker-thread methods wrap it in an instance and hand it to
        /// Dispatcher.Invoke with a control and text, because code off the UI thread may not set
        /// lbStatus.Content directly.
        /// </summary>
        private delegate void dMethodeSetLabel(Control control, string text);

        public ConnectEtape1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the whole connection sequence. The order matters: flowcontrol is cleared and both
        /// handlers are attached before RunWorkerAsync, so no event of this run can fire before its
        /// handler is in place.
        /// </summary>
        private void pageloaded(object sender, RoutedEventArgs e)
        {
            flowcontrol = false; // false by default
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.StartInit);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted);
            // Returns at once. The UI thread stays free to repaint lbStatus while StartInit blocks
            // on adapter exchanges that can each wait several seconds.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// DoWork body, run on the worker thread. Its output is etape, plus flowcontrol and the
        /// ConnectData statics changed along the way. If SI_KWP2000 fails, etape is 2. If it
        /// succeeds with NbEcu above 1, etape is 3. If it succeeds with NbEcu at most 1, etape is 0
        /// when Ecu is empty; otherwise it is 1, after an optional CAN fallback and SearchEcuInfo.
        /// The simulation branch skips the search and ends with 1.
        /// </summary>
        private void StartInit(object sender, DoWorkEventArgs e)
        {
            if (!ConnectData.simulation)
            { // ECU connection
                dMethodeSetLabel dMethode = new dMethodeSetLabel(setLabelText);
                // Dispatcher.Invoke is synchronous, so the worker waits until the UI thread has
                // shown the text before the first adapter command is sent.
                this.Dispatcher.Invoke(dMethode, lbStatus, "Ouverture de la voie de communication");
                // The value 3 becomes retryMax inside SI_KWP2000: the first search range gets
                // three attempts before the method gives up or, for adapters 3 to 5, moves to the
                // second range.
                initOk = SI_KWP2000(ConnectData.ecuAdapter, ConnectData.deviceOBD, 3);  // 3 try to open connection
                if (initOk)
                {
                    // SI_KWP2000 sets NbEcu. It can be 0 when no answer line held the marker
                    // token, 1 after any give-up path, or larger when the collected addresses
                    // matched the count. The choice here rests on NbEcu alone, so CAN protocols
                    // with several matched addresses also reach the selection page, even though
                    // multiEcu stays false for them.
                    if (ConnectData.NbEcu <= 1)
                    { // only one response
                        try
                        {
                            // Takes the first entry of the whole Ecu list. This is the first
                            // address found by the search only if the list was empty when
                            // SI_KWP2000 started, because that method trims only entries added
                            // after the count it recorded.
                            ConnectData.ResponseEcu = ConnectData.Ecu[0];   // extract result
                        }
                        catch
                        {
                            // Reached when Ecu has no entry at index 0. The return skips the CAN
                            // checks and SearchEcuInfo, and RunWorkerCompleted then takes the
                            // shutdown case.
                            etape = 0;      // no valid ECU, closing application
                            ConnectData.wLog("(2634) ECU detected but illegal address");
                            return;
                        }
                        // The | between the comparisons evaluates both sides, which costs nothing
                        // for plain equality tests. The && calls XInitCan7 only when ChooseEcu is
                        // 9 or 7, and the fallback body runs only when that call returns false.
                        if (((ConnectData.ChooseEcu == 9) | (ConnectData.ChooseEcu == 7)) && (!XInitCan7()))
                        { // retry CAN 11 bits 500 kb/s ?
                            RegistryKey key = Registry.CurrentUser;
                            bool AT_force_segmentation;
                            try
                            {
                                // A missing subkey makes OpenSubKey return null, so the GetValue
                                // call throws and the catch sets false. A missing value makes
                                // GetValue return null, and Convert.ToBoolean(null) gives false. A
                                // string such as "True" or a nonzero number gives true.
                                AT_force_segmentation = Convert.ToBoolean(key.OpenSubKey(@"Software\ObdDiagScan").GetValue("ATForceSegmentation"));
                            }
                            catch
                            {
                                AT_force_segmentation = false;  // default value
                            }
                            // Flow control is requested only while the setting is off, so
                            // ATForceSegmentation = true suppresses the dialog even when the
                            // fallback runs.
                            if (!AT_force_segmentation)
                            {
                                flowcontrol = true;
                            }
                            // XInitCan11 returns nothing and only logs its errors, so the step
                            // continues to SearchEcuInfo whether or not the fallback commands were
                            // accepted.
                            XInitCan11();
                            ConnectData.wLog("Reset to CAN bus at 500kb/s");
                        }
                        // Same fallback pattern for ChooseEcu 8 and 6, with XInitCan29 as the
                        // check and XSetCan29 as the fallback. The two blocks test disjoint
                        // values, so at most one of them runs in a pass.
                        if (((ConnectData.ChooseEcu == 8) | (ConnectData.ChooseEcu == 6)) && (!XInitCan29()))
                        { // retry CAN 29 bits 500 kb/s ?
                            RegistryKey key = Registry.CurrentUser;
                            bool AT_force_segmentation;
                            try
                            {
                                // Unlike the 9/7 block, this opens the subkey with write access.
                                // If that open is refused, the exception reaches the catch and the
                                // flag counts as false, which turns flowcontrol on.
                                AT_force_segmentation = Convert.ToBoolean(key.OpenSubKey(@"Software\ObdDiagScan", true).GetValue("ATForceSegmentation"));
                            }
                            catch
                            {
                                AT_force_segmentation = false;  // default value
                            }
                            if (!AT_force_segmentation)
                            {
                                flowcontrol = true;
                            }
                            XSetCan29();
                            ConnectData.wLog("Set on CAN bus at 500kb/s", false);
                        }
                        // Runs whether or not a fallback was needed. It fills SupportedPIDs, the
                        // TestOk flags and the logged identification value through further
                        // exchanges. On an adapter error it can itself request shutdown, and etape
                        // is still set to 1 afterwards.
                        SearchEcuInfo();
                        etape = 1;          // go next step
                    }
                    else
                    {
                        // With several ECUs the choice of address is left to ConnectSelectEcu, so
                        // neither the CAN checks nor SearchEcuInfo run here.
                        etape = 3;          // go step selection ecu
                    }
                }
                else
                { // retry with slow connection
                    // The box is shown from the worker thread and blocks it until the user closes
                    // it. Only then is etape assigned and the completion handler raised.
                    MessageBox.Show("Demarrage normal impossible\nTentative de demarrage lent...", "Rapport de connexion", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    etape = 2;  // go step manual connection
                }
            }
            else
            { // ECU simulation check...
                // No search runs in simulation. ChooseEcu and ResponseEcu are used as they already
                // stand, and they drive the same CAN checks and SearchEcuInfo calls through
                // ConnectData.vci as the real branch.
                ConnectData.wLog("Simulation : " + ConnectData.ResponseEcu, false);
                dMethodeSetLabel dMethode = new dMethodeSetLabel(setLabelText);
                this.Dispatcher.Invoke(dMethode, lbStatus, "Start up ECU simulation : " + ConnectData.ResponseEcu);
                if (((ConnectData.ChooseEcu == 9) | (ConnectData.ChooseEcu == 7)) && (!XInitCan7()))
                { // retry CAN 11 bits 500 kb/s ?
                    RegistryKey key = Registry.CurrentUser;
                    bool AT_force_segmentation;
                    try
                    {
                        // Same registry read as in the real branch: a missing subkey or value
                        // yields false.
                        AT_force_segmentation = Convert.ToBoolean(key.OpenSubKey(@"Software\ObdDiagScan").GetValue("ATForceSegmentation"));
                    }
                    catch
                    {
                        AT_force_segmentation = false;  // default value
                    }
                    if (!AT_force_segmentation)
                    {
                        flowcontrol = true;
                    }
                    XInitCan11();
                    ConnectData.wLog("Reset to CAN bus at 500kb/s", false);
                }
                if (((ConnectData.ChooseEcu == 8) | (ConnectData.ChooseEcu == 6)) && (!XInitCan29()))
                { // retry CAN 29 bits 500 kb/s ?
                    RegistryKey key = Registry.CurrentUser;
                    bool AT_force_segmentation;
                    try
                    {
                        // Write-access open as in the real branch's 8/6 block; a refused open
                        // counts as false.
                        AT_force_segmentation = Convert.ToBoolean(key.OpenSubKey(@"Software\ObdDiagScan", true).GetValue("ATForceSegmentation"));
                    }
                    catch
                    {
                        AT_force_segmentation = false;  // default value
                    }
                    if (!AT_force_segmentation)
                    {
                        flowcontrol = true;
                    }
                    XSetCan29();
                    ConnectData.wLog("Set on CAN bus at 500kb/s", false);
                }
                SearchEcuInfo();
                // No branch in simulation assigns any other value, so the completion handler goes
                // on to ConnectEtape2 (after the flow-control dialog if flowcontrol was set).
                etape = 1;  // go next step
            }
        }

        /// <summary>
        /// Runs on the UI thread after StartInit returns, so it sets lbStatus directly rather than
        /// through the dispatcher. It turns etape into the next action. A value outside 0 to 3
        /// matches no case and leaves this page displayed.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lbStatus.Content = "Fin de l'initialisation";
            switch (etape)
            {
                case 0: // close application
                    // The box is modal on the UI thread; Shutdown is requested only after the user
                    // closes it.
                    MessageBox.Show("Initialisation impossible, fermeture de l'application","Rapport de connexion", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Application.Current.Shutdown();
                    break;
                case 1: // OK : go to step 2
                    // StartInit set flowcontrol only when a CAN fallback ran with
                    // ATForceSegmentation off. ShowDialog blocks until the dialog closes, and its
                    // result is not used, so navigation to step 2 happens whatever the user
                    // chooses.
                    if (flowcontrol)
                    {
                        DialogFlowControl win1 = new DialogFlowControl();                            
                        bool? result = win1.ShowDialog();
                    }
                    ConnectEtape2 etp2 = new ConnectEtape2();
                    NavigationService.Navigate(etp2);
                    break;
                case 2: // go to manual step
                    // Reached when SI_KWP2000 returned false, after the worker has shown its
                    // slow-start message.
                    ConnectManuel etpm = new ConnectManuel();
                    NavigationService.Navigate(etpm);
                    break;
                case 3:  // go to select ecu step
                    // Reached when NbEcu was above 1. The collected addresses stay in
                    // ConnectData.Ecu for the selection page.
                    ConnectSelectEcu etps = new ConnectSelectEcu();
                    NavigationService.Navigate(etps);
                    break;
            }
        }

        /// <summary>
        /// Target of dMethodeSetLabel, run on the UI thread by Dispatcher.Invoke. The control
        /// passed must be a Label; every caller on this page passes lbStatus.
        /// </summary>
        private void setLabelText(System.Windows.Controls.Control control, string text)
        {
            Label label = control as Label;
            label.Content = text;
        }

        /// <summary>
        /// Opens the adapter and searches for ECUs, returning true once a search answer passes
        /// MsgRec. First come six setup commands with a fixed 3000 timeout. Then a loop sends the
        /// search query. On a valid answer it counts the ECUs, reads the protocol into ChooseEcu
        /// and EcuProtocol, collects addresses into Ecu and sets multiEcu. Failed attempts count
        /// against retryMax. Adapters 3, 4 and 5 get a second range of 3 attempts after the first
        /// runs out. Any exception returns false.
        /// </summary>
        private bool SI_KWP2000(ConnectData.ECUadapter VCI, ConnectData.OBDdevice deviceOBD, int i_retry)
        { // init the adapter and detect ECU
            dMethodeSetLabel dMethode = new dMethodeSetLabel(setLabelText);
            this.Dispatcher.Invoke(dMethode, lbStatus, "Ouverture de la voie de communication");
            bool loop_flag = false;  // true once the second search range is in use
            // Starts at i_retry for the first range and is set to 3 when the second range begins.
            int retryMax = i_retry;
            // Counts failed attempts in the current range. The address-collection loop later
            // reuses it as its attempt counter; every exit from that loop returns, so the search
            // loop never sees the reused value.
            int i = 0;              // retry index
            try
            {
                this.Dispatcher.Invoke(dMethode, lbStatus, "Ouverture de la voie de communication");
                // Numeric value of the ECUadapter enum. It is appended as text to the third setup
                // command, and later it decides whether a second search range exists (only for 3,
                // 4 and 5).
                int adapterNumber = (int)VCI;

                ConnectData.vci.sendCommand(StringTable.Get(-1450245901));
                ConnectData.wLog(StringTable.Get(-1450245901), false);
                // nbMsg is passed by ref. It goes in as the number of answers asked for (2 for
                // each setup command), and the value it holds afterwards bounds the logging loop.
                ConnectData.nbMsg = 2;
                // A nonzero retval is only logged; the sequence continues with the next command
                // whatever the adapter answered.
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                // Logging only: nothing from the setup answers is checked or stored, apart from
                // what the shared returndataOBDIdRtn keeps until the next receive.
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                ConnectData.vci.sendCommand(StringTable.Get(-1450246089));
                ConnectData.wLog(StringTable.Get(-1450246089), false);
                ConnectData.nbMsg = 2;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                // The enum number is appended as decimal text; for example, adapterNumber 4 sends
                // the table command followed by "4".
                ConnectData.vci.sendCommand(StringTable.Get(-1450246085) + adapterNumber.ToString());
                ConnectData.wLog(StringTable.Get(-1450246085) + adapterNumber.ToString(), false);
                ConnectData.nbMsg = 2;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                // deviceOBD.protocolNumber is appended in its default ToString form.
                ConnectData.vci.sendCommand(StringTable.Get(-1450246098) + deviceOBD.protocolNumber.ToString());
                ConnectData.wLog(StringTable.Get(-1450246098) + deviceOBD.protocolNumber.ToString(), false);
                ConnectData.nbMsg = 2;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                // deviceOBD.timeoutValue is formatted with a format string from the same table.
                // XInitCan29 uses that same format string for its header value.
                ConnectData.vci.sendCommand(StringTable.Get(-1450246062) + deviceOBD.timeoutValue.ToString(StringTable.Get(-1450246075)));
                ConnectData.wLog(StringTable.Get(-1450246062) + deviceOBD.timeoutValue.ToString(StringTable.Get(-1450246075)), false);
                ConnectData.nbMsg = 2;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                ConnectData.vci.sendCommand(StringTable.Get(-1450246068));
                ConnectData.wLog(StringTable.Get(-1450246068), false);
                ConnectData.nbMsg = 2;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, 3000);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), false);
                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), false);
                }
                for (int j = 0; j < ConnectData.nbMsg; j++)
                {
                    ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, false);
                }

                // Search loop. Each pass is one attempt. It leaves only by returning true after a
                // valid answer, or by break once every range has run out, which falls through to
                // return false.
                i = 0;
                while (true)
                {
                    // Status text. In the first range, attempt 0 shows the plain message and later
                    // attempts add the number i. In the second range the number shown is i + 1, so
                    // its first attempt shows 1.
                    if (!loop_flag)
                    {
                        if (i == 0)
                        {
                            this.Dispatcher.Invoke(dMethode, lbStatus, "Recherche ECU sur CAN " + VCI.ToString() + " gamme 11 bits");
                        }
                        else
                        {
                            this.Dispatcher.Invoke(dMethode, lbStatus, "Recherche ECU sur CAN " + VCI.ToString() + " gamme 11 bits, tentative N°" + i.ToString() + StringTable.Get(-1450245177));
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450245170) + (i + 1).ToString());
                    }

                    // search supported PIDs
                    ConnectData.vci.sendCommand(StringTable.Get(-1450245348));
                    ConnectData.wLog(StringTable.Get(-1450245348), true);
                    // Up to 8 answers are asked for here, more than for setup, because each answer
                    // line containing the marker token counts as one ECU. The longer receive
                    // timeout gives slower ECUs time to reply.
                    ConnectData.nbMsg = 8;
                    ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.longReceiveTimeout);
                    if (ConnectData.retval != 0)
                    {
                        ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                        ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                    }
                    for (int j = 0; j < ConnectData.nbMsg; j++)
                    {
                        ConnectData.wLog(StringTable.Get(-1450242872) + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                    }
                    // Only the first answer is decoded. MsgRec with block 0 fills SupportedPIDs 1
                    // to 32 and sets OkMsgRespons. A null first answer skips MsgRec, since its
                    // length check would throw on null.
                    if (ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn != null)
                    {
                        MsgRec(ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, 0);
                    }
                    else
                    {
                        ConnectData.OkMsgRespons = false;
                    }

                    // A valid answer starts the detection path. That path returns true whatever
                    // the later exchanges produce, unless an exception reaches the outer catch.
                    if (ConnectData.OkMsgRespons)
                    {
                        ConnectData.wLog(StringTable.Get(-1450245376) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                        // count the answering ECUs
                        ConnectData.NbEcu = 0;
                        // Counts the lines of this receive that contain a fixed token; for
                        // example, 3 of 8 lines holding it give NbEcu = 3. The address collection
                        // below must reach exactly this count.
                        for (int j = 0; j < ConnectData.nbMsg; j++)
                        {
                            if (ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn.Contains(StringTable.Get(-1450245318)))
                            {
                                ConnectData.NbEcu++;
                            }
                        }
                        ConnectData.wLog(StringTable.Get(-1450245330) + ConnectData.NbEcu.ToString());

                        // read the protocol in use
                        ConnectData.vci.sendCommand(StringTable.Get(-1450245299));
                        ConnectData.wLog(StringTable.Get(-1450245299));
                        ConnectData.nbMsg = 1;
                        // The reply to this command holds the protocol indicator read just below;
                        // only one answer is asked for.
                        ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                        if (ConnectData.retval != 0)
                        {
                            ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                            ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString());
                        }
                        ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);
                        // The protocol comes from the last character of the first answer. Digits
                        // '0' to '9' map to ChooseEcu 0 to 9, and 'A', 'B', 'C' map to 10, 11, 12.
                        // Any other character gives -1. An empty answer makes protocol.Length - 1
                        // equal -1, which throws and ends the method with false.
                        char[] protocol = ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn.ToCharArray();
                        switch (protocol[protocol.Length - 1])
                        {
                            case 'C':
                                ConnectData.ChooseEcu = 12;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245280);
                                break;
                            case 'B':
                                ConnectData.ChooseEcu = 11;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245488);
                                break;
                            case 'A':
                                ConnectData.ChooseEcu = 10;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245504);
                                break;
                            case '9':
                                ConnectData.ChooseEcu = 9;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245464);
                                break;
                            case '8':
                                ConnectData.ChooseEcu = 8;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245387);
                                break;
                            case '7':
                                ConnectData.ChooseEcu = 7;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245614);
                                break;
                            case '6':
                                ConnectData.ChooseEcu = 6;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245570);
                                break;
                            case '5':
                                ConnectData.ChooseEcu = 5;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245542);
                                break;
                            case '4':
                                ConnectData.ChooseEcu = 4;
                                ConnectData.EcuProtocol = StringTable.Get(-1450245520);
                                break;
                            case '3':
                                ConnectData.ChooseEcu = 3;
                                ConnectData.EcuProtocol = StringTable.Get(-1450244716);
                                break;
                            case '2':
                                ConnectData.ChooseEcu = 2;
                                ConnectData.EcuProtocol = StringTable.Get(-1450244733);
                                break;
                            case '1':
                                ConnectData.ChooseEcu = 1;
                                ConnectData.EcuProtocol = StringTable.Get(-1450244702);
                                break;
                            case '0':
                                ConnectData.ChooseEcu = 0;
                                ConnectData.EcuProtocol = StringTable.Get(-1450244671);
                                break;
                            default:
                                ConnectData.ChooseEcu = -1;
                                ConnectData.EcuProtocol = StringTable.Get(-1450244609);
                                break;
                        }
                        // EcuProtocol holds the table text matching ChooseEcu; it is logged here
                        // and left for later steps.
                        ConnectData.wLog(StringTable.Get(-1450244841) + ConnectData.EcuProtocol);

                        // The answer to this command is only logged; no state is taken from it.
                        ConnectData.vci.sendCommand(StringTable.Get(-1450244850));
                        ConnectData.wLog(StringTable.Get(-1450244850), true);
                        ConnectData.nbMsg = 1;
                        ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                        if (ConnectData.retval != 0)
                        {
                            ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                            ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                        }
                        ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                        // collect the ECU addresses
                        i = 0;
                        int ecuBase = ConnectData.Ecu.Count;
                        while (true)
                        {
                            // outDataOk counts only the addresses found in this attempt. Entries
                            // added by earlier attempts of this loop are removed first, so only
                            // this attempt's addresses follow what Ecu held before.
                            while (ConnectData.Ecu.Count > ecuBase)
                            {
                                ConnectData.Ecu.RemoveAt(ConnectData.Ecu.Count - 1);
                            }
                            int outDataOk = 0;
                            // Each collection attempt re-sends the same search query as the
                            // detection loop and asks for up to 8 answers. How the addresses are
                            // parsed depends on ChooseEcu.
                            ConnectData.vci.sendCommand(StringTable.Get(-1450245348));
                            ConnectData.wLog(StringTable.Get(-1450245348), true);
                            ConnectData.nbMsg = 8;
                            ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.longReceiveTimeout);
                            if (ConnectData.retval != 0)
                            {
                                ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                                ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                            }
                            for (int j = 0; j < ConnectData.nbMsg; j++)
                            {
                                ConnectData.wLog(StringTable.Get(-1450242872) + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                            }

                            // For ChooseEcu 6 and 8, every space-separated word of three or more
                            // characters in each answer counts as an address. For example, an
                            // answer "AB CDE FGH" adds CDE and FGH and raises outDataOk by 2.
                            if ((ConnectData.ChooseEcu == 6) | (ConnectData.ChooseEcu == 8))
                            {
                                for (int j = 0; j < ConnectData.nbMsg; j++)
                                {
                                    foreach (string word in ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn.Split(' '))
                                    {
                                        if (word.Length >= 3)
                                        {
                                            ConnectData.wLog(StringTable.Get(-1450244814) + word, true);
                                            ConnectData.Ecu.Add(word);
                                            outDataOk++;
                                        }
                                    }
                                }
                                // Success needs the address count to equal NbEcu exactly; more or
                                // fewer both cause a retry. After five attempts the method stops
                                // collecting, sets NbEcu to 1, sends one more command and still
                                // returns true with multiEcu false.
                                if (outDataOk == ConnectData.NbEcu)
                                {
                                    ConnectData.wLog(StringTable.Get(-1450244978), true);
                                    break;
                                }
                                ConnectData.wLog(StringTable.Get(-1450244822), true);
                                i++;
                                if (i < 5)
                                {
                                    continue;
                                }
                                // NbEcu 1 makes StartInit treat the result as a single ECU and
                                // take Ecu[0]. The addresses from the last failed attempt stay in
                                // Ecu, because trimming only happens at the start of the next
                                // attempt.
                                ConnectData.NbEcu = 1;
                                ConnectData.wLog(StringTable.Get(-1450244749));
                                ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                                ConnectData.wLog(StringTable.Get(-1450244966), true);
                                ConnectData.nbMsg = 1;
                                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                                if (ConnectData.retval != 0)
                                {
                                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                                }
                                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                                ConnectData.multiEcu = false;
                                return true;
                            }
                            else if ((ConnectData.ChooseEcu == 9) | (ConnectData.ChooseEcu == 7))
                            {
                                // For ChooseEcu 9 and 7, an answer counts when its third word
                                // equals a table token, and the fourth word is stored as the
                                // address. An answer with too few words throws inside the try, is
                                // logged and skipped, so it lowers outDataOk instead of ending the
                                // search.
                                for (int j = 0; j < ConnectData.nbMsg; j++)
                                {
                                    string[] word = ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn.Split(' ');
                                    try
                                    {
                                        // Word indexes are zero-based: "w0 w1 TOKEN addr" adds
                                        // addr; "w0 TOKEN addr" has no match at index 2 and adds
                                        // nothing.
                                        if (word[2] == StringTable.Get(-1450244899))
                                        {
                                            ConnectData.wLog(StringTable.Get(-1450244924) + word[3], true);
                                            ConnectData.Ecu.Add(word[3]);
                                            outDataOk++;
                                        }
                                    }
                                    catch
                                    {
                                        ConnectData.wLog(StringTable.Get(-1450244895) + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                                    }
                                }
                                if (outDataOk == ConnectData.NbEcu)
                                {
                                    ConnectData.wLog(StringTable.Get(-1450245059), true);
                                    break;
                                }
                                ConnectData.wLog(StringTable.Get(-1450244822), true);
                                i++;
                                if (i < 5)
                                {
                                    continue;
                                }
                                ConnectData.NbEcu = 1;
                                ConnectData.wLog(StringTable.Get(-1450244749), true);
                                ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                                ConnectData.wLog(StringTable.Get(-1450244966), true);
                                ConnectData.nbMsg = 1;
                                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                                if (ConnectData.retval != 0)
                                {
                                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                                }
                                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                                ConnectData.multiEcu = false;
                                return true;
                            }
                            else if ((ConnectData.ChooseEcu == 5) | (ConnectData.ChooseEcu == 4))
                            {
                                // ChooseEcu 5 and 4 use the same rule one word earlier: the token
                                // in the second word, the address in the third. Short answers are
                                // logged and skipped as above.
                                for (int j = 0; j < ConnectData.nbMsg; j++)
                                {
                                    string[] word = ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn.Split(' ');
                                    try
                                    {
                                        if (word[1] == StringTable.Get(-1450244899))
                                        {
                                            ConnectData.wLog(StringTable.Get(-1450245003) + word[2], true);
                                            ConnectData.Ecu.Add(word[2]);
                                            outDataOk++;
                                        }
                                    }
                                    catch
                                    {
                                        ConnectData.wLog(StringTable.Get(-1450245016) + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                                    }
                                }
                                if (outDataOk == ConnectData.NbEcu)
                                {
                                    ConnectData.wLog(StringTable.Get(-1450244335), true);
                                    break;
                                }
                                ConnectData.wLog(StringTable.Get(-1450244165), true);
                                i++;
                                if (i < 5)
                                {
                                    continue;
                                }
                                ConnectData.NbEcu = 1;
                                ConnectData.wLog(StringTable.Get(-1450244145), true);
                                ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                                ConnectData.wLog(StringTable.Get(-1450244966), true);
                                ConnectData.nbMsg = 1;
                                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                                if (ConnectData.retval != 0)
                                {
                                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                                }
                                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                                ConnectData.multiEcu = false;
                                return true;
                            }
                            else if (ConnectData.ChooseEcu == 3)
                            {
                                // ChooseEcu 3 looks for a different token in the second word and
                                // takes the third as the address. This branch walks every element
                                // of the received array with foreach instead of the first nbMsg
                                // entries.
                                foreach (dataOBDIdRtn retval1 in ConnectData.returndataOBDIdRtn)
                                {
                                    string[] word = retval1.outDataOBDIdRtn.Split(' ');
                                    try
                                    {
                                        if (word[1] == StringTable.Get(-1450244309))
                                        {
                                            ConnectData.wLog(StringTable.Get(-1450244270) + word[2]);
                                            ConnectData.Ecu.Add(word[2]);
                                            outDataOk++;
                                        }
                                    }
                                    catch
                                    {
                                        ConnectData.wLog(StringTable.Get(-1450245016) + retval1.outDataOBDIdRtn, true);
                                    }
                                }
                                if (outDataOk == ConnectData.NbEcu)
                                {
                                    ConnectData.wLog(StringTable.Get(-1450244394), true);
                                    break;
                                }
                                ConnectData.wLog(StringTable.Get(-1450244236), true);
                                i++;
                                if (i < 5)
                                {
                                    continue;
                                }
                                // After five unmatched attempts, ChooseEcu 3 also falls back to
                                // one ECU and multiEcu false, like the other branches.
                                ConnectData.NbEcu = 1;
                                ConnectData.wLog(StringTable.Get(-1450244474), true);
                                ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                                ConnectData.wLog(StringTable.Get(-1450244966), true);
                                ConnectData.nbMsg = 1;
                                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                                if (ConnectData.retval != 0)
                                {
                                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), true);
                                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                                }
                                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                                ConnectData.multiEcu = false;
                                return true;
                            }
                            else
                            {
                                // Any other ChooseEcu (-1, 0 to 2, 10 to 12) skips collection.
                                // NbEcu is set to 1, nothing is added to Ecu, and the method
                                // returns after one more command.
                                ConnectData.wLog(StringTable.Get(-1450244384), true);
                                ConnectData.NbEcu = 1;
                                ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                                ConnectData.wLog(StringTable.Get(-1450244966), true);
                                ConnectData.nbMsg = 1;
                                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                                if (ConnectData.retval != 0)
                                {
                                    ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), true);
                                    ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                                }
                                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                                ConnectData.multiEcu = false;
                                return true;
                            }
                        }

                        // Reached only after a collection attempt matched NbEcu. multiEcu is set
                        // only for ChooseEcu 3, 4 or 5 with more than one ECU. Every other case
                        // sends the same closing command the give-up paths use.
                        if ((ConnectData.NbEcu > 1) & ((ConnectData.ChooseEcu == 3) | (ConnectData.ChooseEcu == 4) | (ConnectData.ChooseEcu == 5)))
                        {
                            ConnectData.multiEcu = true;
                        }
                        else
                        {
                            ConnectData.multiEcu = false;
                            ConnectData.vci.sendCommand(StringTable.Get(-1450244966));
                            ConnectData.wLog(StringTable.Get(-1450244966), true);
                            ConnectData.nbMsg = 1;
                            ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                            if (ConnectData.retval != 0)
                            {
                                ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval));
                                ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                            }
                            ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                        }
                        return true;
                    }

                    // Not a valid answer: the first answer is logged and one failed attempt is
                    // counted.
                    ConnectData.wLog(StringTable.Get(-1450244525) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
                    i++;
                    if (i >= retryMax)
                    {
                        // Stops when the second range has already been tried, or when the adapter
                        // number is not 3, 4 or 5. For example, with retryMax 3, adapter 2 makes
                        // three attempts and then returns false, while adapter 4 makes 3 + 3.
                        if ((loop_flag) || ((adapterNumber != 5) && (adapterNumber != 4) && (adapterNumber != 3)))
                        { // no result in the second range
                            break;
                        }
                        // try the second range
                        loop_flag = true;
                        ConnectData.wLog(StringTable.Get(-1450244535), true);
                        ConnectData.wLog(StringTable.Get(-1450239612), true);
                        ConnectData.wLog(StringTable.Get(-1450244535), true);

                        // Three commands prepare the second range. Each asks for one answer, and
                        // the answers are only logged.
                        ConnectData.vci.sendCommand(StringTable.Get(-1450239521));
                        ConnectData.wLog(StringTable.Get(-1450239521), true);
                        ConnectData.nbMsg = 1;
                        ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                        if (ConnectData.retval != 0)
                        {
                            ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), true);
                            ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                        }
                        for (int j = 0; j < ConnectData.nbMsg; j++)
                        {
                            ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                        }

                        ConnectData.vci.sendCommand(StringTable.Get(-1450239538));
                        ConnectData.wLog(StringTable.Get(-1450239538), true);
                        ConnectData.nbMsg = 1;
                        ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                        if (ConnectData.retval != 0)
                        {
                            ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), true);
                            ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                        }
                        for (int j = 0; j < ConnectData.nbMsg; j++)
                        {
                            ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                        }

                        ConnectData.vci.sendCommand(StringTable.Get(-1450239495));
                        ConnectData.wLog(StringTable.Get(-1450239495), true);
                        ConnectData.nbMsg = 1;
                        ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                        if (ConnectData.retval != 0)
                        {
                            ConnectData.wLog(ConnectData.vci.getErrorText(ConnectData.retval), true);
                            ConnectData.wLog("Nombre de caractères reçus : " + ConnectData.nbMsg.ToString(), true);
                        }
                        for (int j = 0; j < ConnectData.nbMsg; j++)
                        {
                            ConnectData.wLog("Call : Receive [" + j.ToString() + "] = " + ConnectData.returndataOBDIdRtn[j].headerOBDIdRtn.ToString() + " = " + ConnectData.returndataOBDIdRtn[j].outDataOBDIdRtn, true);
                        }

                        // The second range always gets 3 attempts, whatever i_retry was. i
                        // restarts at 0, so the status numbering restarts at 1.
                        retryMax = 3;
                        i = 0;
                    }
                }
                // Reached only through the break above, after every range failed.
                return false;
            }
            catch
            {
                // Any exception in the exchanges or in parsing gives false; StartInit then takes
                // the manual-connection path.
                return false;
            }
        }

        /// <summary>
        /// Runs a fixed sequence of queries, each sent until it succeeds or ConnectData.maxtry
        /// attempts are used. Three supported-PID queries go through MsgRec into SupportedPIDs
        /// 1-32, 33-64 and 65-96. One query goes through CheckIdent. Six more set TestOk1 to
        /// TestOk6 when their answer contains an expected token. A query that never succeeds leaves
        /// its flag false and the sequence moves on. An exception shows an error box, clears
        /// Connexioncompleted and requests shutdown.
        /// </summary>
        private void SearchEcuInfo()
        {
            dMethodeSetLabel dMethode = new dMethodeSetLabel(setLabelText);
            try
            {
                // Drops answers left over from earlier exchanges, so the first readAnswer returns
                // the reply to this query.
                ConnectData.vci.clearRxQueue();
                string tempothis;
                // Attempt counter, reset to 0 before each query.
                int thesend = 0;
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450245348));
                    ConnectData.wLog(StringTable.Get(-1450245348), true);
                    this.Dispatcher.Invoke(dMethode, lbStatus, "Envoi PID 01 00");
                    // readAnswer yields a single answer. Its text goes to MsgRec with block 0:
                    // SupportedPIDs 1 to 32, header built from TabIdEcu[0].
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    MsgRec(tempothis, 0);
                    if (ConnectData.OkMsgRespons)
                    {
                        ConnectData.wLog(StringTable.Get(-1450245376) + tempothis, true);
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    // With maxtry 3 the query is sent at most three times. With maxtry 0 or less
                    // it is still sent once, because the limit is checked after the first send.
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                do
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239733));
                    ConnectData.wLog(StringTable.Get(-1450239733), true);
                    this.Dispatcher.Invoke(dMethode, lbStatus, "Envoi PID 09 00");
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Block 1: MsgRec compares the header with TabIdEcu[2] and writes
                    // SupportedPIDs 33 to 64.
                    MsgRec(tempothis, 1);
                    if (ConnectData.OkMsgRespons)
                    {
                        ConnectData.wLog(StringTable.Get(-1450245376) + tempothis, true);
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    // This loop and the next use do-while without clearing the receive queue
                    // between attempts; they still send at least once and at most maxtry times
                    // when maxtry is 1 or more.
                    thesend++;
                }
                while (thesend < ConnectData.maxtry);

                thesend = 0;
                do
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239650));
                    ConnectData.wLog(StringTable.Get(-1450239650), true);
                    this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239678));
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Block 2: header from TabIdEcu[4], flags into SupportedPIDs 65 to 96.
                    MsgRec(tempothis, 2);
                    if (ConnectData.OkMsgRespons)
                    {
                        ConnectData.wLog(StringTable.Get(-1450245376) + tempothis, true);
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                }
                while (thesend < ConnectData.maxtry);

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239647));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239872));
                    ConnectData.wLog(StringTable.Get(-1450239872), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // CheckIdent decides the OkMsgRespons value read just after. IdentValue is
                    // logged next to the answer here and again in each of the six tests below.
                    ConnectData.CheckIdent(tempothis);
                    if (ConnectData.OkMsgRespons)
                    {
                        // The try around logging keeps a failure while building the log text from
                        // aborting the sequence; the loop breaks either way.
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239815));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239747));
                    ConnectData.wLog(StringTable.Get(-1450239747), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Success here is only a substring test: the answer must contain a fixed
                    // token. TestOk1 is reassigned on each attempt, so after maxtry failures it is
                    // false. A null answer text throws here and reaches the outer catch.
                    ConnectData.TestOk1 = tempothis.Contains(StringTable.Get(-1450239775));
                    if (ConnectData.TestOk1)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450239979), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        // Both the success and the give-up outcome of each test are logged with
                        // false as the second argument, unlike the per-attempt logs.
                        ConnectData.wLog(StringTable.Get(-1450239939), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239935));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239053));
                    ConnectData.wLog(StringTable.Get(-1450239053), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Same pattern as the TestOk1 loop, with its own query and token; the result
                    // stays in TestOk2.
                    ConnectData.TestOk2 = tempothis.Contains(StringTable.Get(-1450239068));
                    if (ConnectData.TestOk2)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450239019), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        ConnectData.wLog(StringTable.Get(-1450238983), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239223));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239156));
                    ConnectData.wLog(StringTable.Get(-1450239156), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Same pattern again; TestOk3 holds whether any attempt's answer contained its
                    // token.
                    ConnectData.TestOk3 = tempothis.Contains(StringTable.Get(-1450239120));
                    if (ConnectData.TestOk3)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450239132), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        ConnectData.wLog(StringTable.Get(-1450239309), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450239282));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450239434));
                    ConnectData.wLog(StringTable.Get(-1450239434), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Same pattern; the result goes to TestOk4.
                    ConnectData.TestOk4 = tempothis.Contains(StringTable.Get(-1450239427));
                    if (ConnectData.TestOk4)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450239452), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        ConnectData.wLog(StringTable.Get(-1450239375), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450238582));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450238473));
                    ConnectData.wLog(StringTable.Get(-1450238473), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Same pattern; the result goes to TestOk5.
                    ConnectData.TestOk5 = tempothis.Contains(StringTable.Get(-1450238469));
                    if (ConnectData.TestOk5)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450238481), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        ConnectData.wLog(StringTable.Get(-1450238672), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                thesend = 0;
                this.Dispatcher.Invoke(dMethode, lbStatus, StringTable.Get(-1450238643));
                while (true)
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450238836));
                    ConnectData.wLog(StringTable.Get(-1450238836), true);
                    tempothis = ConnectData.readAnswer().outDataOBDIdRtn;
                    // Last test of the sequence; the result goes to TestOk6.
                    ConnectData.TestOk6 = tempothis.Contains(StringTable.Get(-1450238797));
                    if (ConnectData.TestOk6)
                    {
                        try
                        {
                            ConnectData.wLog(StringTable.Get(-1450245376) + tempothis + StringTable.Get(-1450239820) + ConnectData.IdentValue, true);
                            ConnectData.wLog(StringTable.Get(-1450238790), false);
                        }
                        catch
                        {
                        }
                        break;
                    }
                    ConnectData.wLog(StringTable.Get(-1450244525) + tempothis, true);
                    thesend++;
                    if (thesend >= ConnectData.maxtry)
                    {
                        ConnectData.wLog(StringTable.Get(-1450238773), false);
                        break;
                    }
                    ConnectData.vci.clearRxQueue(); // clear the receiver buffer
                }

                // A failure to post the final status text is ignored, so it cannot reach the outer
                // catch and its shutdown.
                try
                {
                    this.Dispatcher.Invoke(dMethode, lbStatus, "End Identify ECU");
                }
                catch
                {
                }
            }
            catch
            {
                // Any exception from the adapter calls, readAnswer, MsgRec, CheckIdent or the
                // status updates ends here.
                MessageBox.Show("Error with VCI interface", "ERROR !", MessageBoxButton.OK, MessageBoxImage.Hand);
                ConnectData.Connexioncompleted = false;
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Decodes one supported-PID answer into 32 flags. Empty text, text under 16 characters, or
        /// first five characters that differ from the header built from TabIdEcu[num * 2] set
        /// OkMsgRespons false and leave SupportedPIDs untouched. Otherwise it skips six characters,
        /// reads four two-character blocks and writes one flag per bit into SupportedPIDs[num * 32
        /// + 1] to [num * 32 + 32].
        /// </summary>
        private void MsgRec(string message, int num)
        {
            string recievedData = message;
            // Empty frame
            if (message == string.Empty)
            {
                ConnectData.OkMsgRespons = false;
                return;
            }

            // With nb_blocs 4, taille_chaine is 5 + 3 × 4 − 1 = 16: five header characters and
            // three per block, less one.
            int nb_blocs = 4;
            int taille_chaine = 5 + 3 * nb_blocs - 1;

            // Too short
            if (message.Length < taille_chaine)
            {
                ConnectData.OkMsgRespons = false;
                return;
            }

            // Not valid header
            string firstFivechar = message.Substring(0, 5);
            // num 0, 1, 2 select TabIdEcu[0], [2], [4] for the header, and only the first five
            // characters of the answer are compared.
            string header = StringTable.Get(-1450238189) + ConnectData.TabIdEcu[num * 2].ToString() + StringTable.Get(-1450238183);
            if (firstFivechar != header)
            {
                ConnectData.OkMsgRespons = false;
                return;
            }

            // 6 first chars are not realy usefull
            recievedData = message.Substring(6, message.Length - 6);
            // The blocks sit at offsets 0, 3, 6 and 9 of the text after the first six characters.
            // hextoint turns each two-character block into the integer whose bits are spread out
            // below.
            int[] hexValueString = new int[nb_blocs];
            for (int i = 0; i < nb_blocs; i++)
            {
                hexValueString[i] = ConnectData.hextoint(recievedData.Substring(3 * i, 2));
            }
            // Bits are taken most significant first. Bit 7 of block i becomes index num*32 + i*8 +
            // 1 and bit 0 becomes num*32 + i*8 + 8. For example, num 0 with block 0 = 0xBE
            // (10111110) sets indices 1, 3, 4, 5, 6, 7 true and 2, 8 false.
            for (int i = 0; i < 4; i++)
            {
                int tempHex = 0x80;     // Hex char 1 0 0 0 0 0 0 0
                int tempInt = 0;
                for (int j = 0; j < 8; j++)
                {
                    tempInt = hexValueString[i] & tempHex;
                    // Shifting by 7 − j brings the masked bit down to 0 or 1 for
                    // Convert.ToBoolean. tempHex halves at each step, from 0x80 down to 0x01.
                    tempInt = tempInt >> (7 - j);
                    ConnectData.SupportedPIDs[(num * 32) + (i * 8) + j + 1] = Convert.ToBoolean(tempInt);
                    tempHex = tempHex / 2;
                }
            }
            // Set only after all 32 flags are written, so true means the whole range was refreshed
            // from this answer.
            ConnectData.OkMsgRespons = true;
        }

        /// <summary>
        /// Reconfigures the adapter for ChooseEcu 9 or 7 with five commands, three of them carrying
        /// ResponseEcu. It then sends the supported-PID query up to five times until MsgRec accepts
        /// an answer, and returns that acceptance. A success also rewrites SupportedPIDs 1 to 32.
        /// Any exception is logged and gives false, which makes StartInit run the XInitCan11
        /// fallback.
        /// </summary>
        public bool XInitCan7()
        {  // CAN 11 bits
            try
            {
                ConnectData.wLog(StringTable.Get(-1450238207));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238207));
                // One answer is asked for per setup command, with the normal receiveTimeout rather
                // than the longer search timeout.
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                // The first answer entry is logged, not tested; a rejected command does not stop
                // the sequence.
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                ConnectData.wLog(StringTable.Get(-1450238131));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238131));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                // ResponseEcu is appended as text. It holds the address StartInit took from
                // Ecu[0], or its existing value in simulation.
                ConnectData.wLog(StringTable.Get(-1450238083) + ConnectData.ResponseEcu);
                ConnectData.vci.sendCommand(StringTable.Get(-1450238083) + ConnectData.ResponseEcu);
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                ConnectData.wLog(StringTable.Get(-1450238103));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238103));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                ConnectData.wLog(StringTable.Get(-1450238310) + ConnectData.ResponseEcu + StringTable.Get(-1450244899));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238310) + ConnectData.ResponseEcu + StringTable.Get(-1450244899));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                ConnectData.wLog(StringTable.Get(-1450238325) + ConnectData.ResponseEcu + StringTable.Get(-1450244899));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238325) + ConnectData.ResponseEcu + StringTable.Get(-1450244899));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450238157) + ConnectData.vci.getErrorText(ConnectData.retval));
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString());
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn);

                // Clearing before the check drops any answers to the setup commands still queued,
                // so readAnswer sees the reply to the query.
                ConnectData.vci.clearRxQueue();
                int tries = 0;
                // For example, two rejected answers and an accepted third stop the loop with tries
                // 3; five rejections stop it with OkMsgRespons false.
                do
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450245348));
                    ConnectData.wLog(StringTable.Get(-1450238297));
                    dataOBDIdRtn answer = ConnectData.readAnswer();
                    MsgRec(answer.outDataOBDIdRtn, 0);
                    tries++;
                }
                while (!ConnectData.OkMsgRespons && tries < 5);
                if (ConnectData.OkMsgRespons)
                {
                    ConnectData.wLog("Response found : XinitCan7 ok");
                }
                else
                {
                    ConnectData.wLog(StringTable.Get(-1450238412));
                }
                // OkMsgRespons is the shared flag MsgRec wrote on the last attempt, so it reflects
                // only that final answer.
                return ConnectData.OkMsgRespons;
            }
            catch
            {
                // Any exception, including one from indexing an answer, is logged and reported as
                // false.
                ConnectData.wLog(StringTable.Get(-1450238348));
                return false;
            }
        }

        /// <summary>
        /// Same shape as XInitCan7, for ChooseEcu 8 or 6. Five setup commands are sent: two fixed,
        /// one with ResponseEcu, and two with a header text derived from ResponseEcu. It returns
        /// whether an answer to the supported-PID query passes MsgRec within five sends. An
        /// exception, including one from a ResponseEcu shorter than three characters, gives false.
        /// </summary>
        public bool XInitCan29()
        {  // CAN 29 bits
            try
            {
                ConnectData.wLog(StringTable.Get(-1450238207));
                ConnectData.vci.sendCommand(StringTable.Get(-1450238207));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241653) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                ConnectData.wLog(StringTable.Get(-1450238131), true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450238131));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241653) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                // Takes the second and third characters of ResponseEcu, converts them with
                // hextoint and subtracts 8. For example, if hextoint returns 232 for them,
                // headerValue is 224. The format string shared with SI_KWP2000's timeout command
                // then turns it into text.
                int headerValue = ConnectData.hextoint(ConnectData.ResponseEcu.Substring(1, 2)) - 8;
                string headerText = StringTable.Get(-1450241595) + headerValue.ToString(StringTable.Get(-1450246075));

                ConnectData.wLog(StringTable.Get(-1450241587) + ConnectData.ResponseEcu, true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241587) + ConnectData.ResponseEcu);
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241653) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                ConnectData.wLog(StringTable.Get(-1450241537) + headerText, true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241537) + headerText);
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241653) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                ConnectData.wLog(StringTable.Get(-1450241566) + headerText, true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241566) + headerText);
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241653) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                // As in XInitCan7, queued setup answers are cleared before the check loop.
                ConnectData.vci.clearRxQueue();
                int tries = 0;
                do
                {
                    ConnectData.vci.sendCommand(StringTable.Get(-1450245348));
                    ConnectData.wLog(StringTable.Get(-1450241774), true);
                    dataOBDIdRtn answer = ConnectData.readAnswer();
                    // Block 0 again, so a success rewrites SupportedPIDs 1 to 32 and OkMsgRespons
                    // ends the loop.
                    MsgRec(answer.outDataOBDIdRtn, 0);
                    tries++;
                }
                while (!ConnectData.OkMsgRespons && tries < 5);
                if (ConnectData.OkMsgRespons)
                {
                    ConnectData.wLog("Response found : XinitCan29 OK", true);
                }
                else
                {
                    ConnectData.wLog(StringTable.Get(-1450241681), true);
                }
                return ConnectData.OkMsgRespons;
            }
            catch
            {
                // The exception is only logged; false makes StartInit run the XSetCan29 fallback.
                ConnectData.wLog(StringTable.Get(-1450241873), true);
                return false;
            }
        }

        /// <summary>
        /// Fallback after XInitCan7 fails: two fixed commands, with one answer each asked for and
        /// logged. Nothing is checked; a nonzero retval or an exception is only logged, and the
        /// caller carries on to SearchEcuInfo.
        /// </summary>
        public void XInitCan11()
        {  // CAN 11 bits 500kbps
            try
            {
                ConnectData.wLog(StringTable.Get(-1450241818), true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241818));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450242029) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                ConnectData.wLog(StringTable.Get(-1450242011), true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450242011));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450242029) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
            }
            catch
            {
                ConnectData.wLog(StringTable.Get(-1450241955), true);
            }
        }

        /// <summary>
        /// Fallback after XInitCan29 fails: two fixed commands whose answers and errors are only
        /// logged. No value is returned, so StartInit continues as if it succeeded.
        /// </summary>
        public void XSetCan29()
        {  // CAN 29 bits 500kbps
            try
            {
                ConnectData.wLog(StringTable.Get(-1450241940), true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241940));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241124) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);

                ConnectData.wLog(StringTable.Get(-1450241106), true);
                ConnectData.vci.sendCommand(StringTable.Get(-1450241106));
                ConnectData.nbMsg = 1;
                ConnectData.retval = ConnectData.vci.receiveMessages(out ConnectData.returndataOBDIdRtn, ref ConnectData.nbMsg, ConnectData.receiveTimeout);
                if (ConnectData.retval != 0)
                {
                    ConnectData.wLog(StringTable.Get(-1450241124) + ConnectData.vci.getErrorText(ConnectData.retval), true);
                    ConnectData.wLog("Nombre de caractères reçus = " + ConnectData.nbMsg.ToString(), true);
                }
                ConnectData.wLog(StringTable.Get(-1450245264) + ConnectData.returndataOBDIdRtn[0].outDataOBDIdRtn, true);
            }
            catch
            {
                // An exception is only logged here, so a failed fallback still lets StartInit go
                // on to SearchEcuInfo.
                ConnectData.wLog(StringTable.Get(-1450241061), true);
            }
        }
    }
}
