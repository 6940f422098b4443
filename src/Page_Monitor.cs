/*
 * Live monitor page that polls up to three vehicle PIDs in turn, decodes each reply and shows it
 * in a value box, in a 60-second ZedGraph chart and on the report channel, and can record readings
 * to a semicolon-separated file. Load_window fills the three selectors from the PIDs marked
 * available, opens the selected interface and starts a BackgroundWorker. The worker's loop reads a
 * reply, hands it to Acqui_label on the UI thread, then sends the request for the current slot and
 * moves to the next slot. Each reply is credited to Indice_requete_OLD, the slot requested on the
 * previous pass, and goes to Recuperation_code_OBD for zero-byte PIDs (voltage text) or to
 * Recuperation_code_CAN for byte-encoded replies. Both decoders share the result fields, add to
 * the slot's DataSeries, redraw through Update_graph and, while recording, buffer three readings
 * per file line. Window_Closed clears the loop flag, and RunWorkerCompleted then reopens the
 * interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Media;
using ObdDiagScanWpf.Properties;
using ZedGraph;
using System.Windows.Controls;

namespace ObdDiagScanWpf{
    /// <summary>
    /// Interaction logic for Page_Monitor.xaml
    /// </summary>
    public sealed partial class Page_Monitor : System.Windows.Controls.Page{

        #region Definition variables globales.

        /// <summary>
        /// Runs BackgroundWorker_DoWork, the poll loop; created and started in Load_window only
        /// when at least one PID is available.
        /// </summary>
        BackgroundWorker BackgroundWorker_requete;
        /// <summary>
        /// Gates slots 1 and 2 of the rotation: while isFirstCycleEnabled is false, slot 1 is not
        /// chosen as the next slot, and while isSecondCycleEnabled is false, slot 2 is skipped.
        /// Slot 0 is requested on every round. Set by the pause and play buttons.
        /// </summary>
        public bool isFirstCycleEnabled=true,isSecondCycleEnabled=true;
        /// <summary>
        /// Gauge window built in the constructor at the main window's top-left corner and sharing
        /// reportChannel; shown on load and closed in Window_Closed.
        /// </summary>
        Window_Jauge Fenetre_Jauge;
        /// <summary>
        /// WinForms ZedGraph control hosted inside chartGrid; it is null until Load_window creates
        /// it, which is why Window_SizeChanged wraps its use in a try.
        /// </summary>
        WindowsFormsZedGraph.ZedGraphUserControl GraphCSharpControl;
        /// <summary>
        /// Static, so it is shared across instances; while true, each decoded value is also sent to
        /// reportChannel. Load_window sets it when polling starts.
        /// </summary>
        public static bool isSessionActive=false ;
        /// <summary>
        /// Loop condition for the worker; set in Load_window, cleared in Window_Closed, and read on
        /// the worker thread once per pass.
        /// </summary>
        bool Boucle_Monitor;
        public bool isReady;
        /// <summary>
        /// Channel named "Monitor" that receives the details of each PID selection and, during a
        /// session, each decoded value; also handed to the gauge window.
        /// </summary>
        public ReportChannel reportChannel;
        /// <summary>
        /// True while readings are buffered and written to the file at time_SAVE; toggled by
        /// Button_Click_record.
        /// </summary>
        bool Enregistre = false;
        /// <summary>
        /// Slot 0, 1 or 2 whose PID the loop sends next; it indexes liste_indice_global_AFFICHE.
        /// </summary>
        int indice_requete = 0;//request indice in the window
        /// <summary>
        /// Slot the next reply is credited to. The loop copies indice_requete here just after
        /// sending, so the reply read on the following pass is decoded against the PID that was
        /// requested.
        /// </summary>
        int Indice_requete_OLD = 0;
        /// <summary>
        /// Maps a selector item index to an index in the global PID tables (name_PID_, unit_PID,
        /// desciption_PID_ and the others), with one entry per available PID. The extra element
        /// leaves room for entry 0 when no PID is available.
        /// </summary>
        int[] liste_indice_global = new int[Variables_globales.name_PID_.Length+1];
        /// <summary>
        /// Global PID index assigned to each of the three slots; read by the worker to build
        /// requests and by the decoders to parse replies.
        /// </summary>
        int[] liste_indice_global_AFFICHE = new int[3];
        /// <summary>
        /// Outcome of the last decode, set by the Recuperation_code methods and read by Acqui_label
        /// to choose the accepted or refused status message.
        /// </summary>
        bool Valeur_lu;
        bool ok_Lancement = true;
        /// <summary>
        /// Time of the last reply in seconds (ElapsedMs / 1000), used as the graph X value.
        /// </summary>
        double PID_TextBox_resulatat_double;
        /// <summary>
        /// Decoded value of the last reply; reset to 0 whenever a reply is refused.
        /// </summary>
        double PID_TextBox_resulatat_double2;
        string PID_TextBox_resulatat_string;
        /// <summary>
        /// Data bytes of the last byte-encoded reply, one per element; the PID's byte count from
        /// nombre_data must not exceed these eight elements.
        /// </summary>
        int[] PID_valeur = new int[8];
        /// <summary>
        /// Wall-clock start of recording, from which the time of each file line is computed.
        /// </summary>
        DateTime time_acquisition_DEBUT;
        /// <summary>
        /// Counts readings already buffered for the current file line (0, 1 or 2); when a reading
        /// arrives at 2, the line is written and the count goes back to 0.
        /// </summary>
        int time_recording=0;
        /// <summary>
        /// Path of the recording file chosen in Button_Click_record.
        /// </summary>
        string time_SAVE;
        /// <summary>
        /// Line buffers for recording: tram_SAVE gathers descriptions, unit_SAVE gathers units and
        /// name_SAVE gathers values, each item followed by ';'.
        /// </summary>
        string tram_SAVE = string.Empty;
        string unit_SAVE = string.Empty;
        string name_SAVE = string.Empty;
        /// <summary>
        /// Point history of slots 0, 1 and 2 (X in seconds, Y the decoded value). A new series
        /// replaces the old one whenever that slot's PID is changed, so earlier points are dropped.
        /// </summary>
        DataSeries Variable1;
        DataSeries Variable2;
        DataSeries Variable3;
        /// <summary>
        /// Tick values (100 ns units) taken at page load and at each USBCAN_2A or GODIAG_J2534
        /// reply, used to derive ElapsedMs.
        /// </summary>
        long Temps_depart, temps_arrive;
       
        #endregion
        #region Constructeur
        /// <summary>
        /// Constructeur de la class
        /// </summary>
        public Page_Monitor()
        {
            InitializeComponent();
            // Created before the gauge window, which takes it in its constructor.
            reportChannel = new ReportChannel("Monitor");
            // The loop receives before it first sends, so the very first reply is decoded against
            // slot 2, while slot 0 is the first slot requested.
            Indice_requete_OLD = 2;
            indice_requete = 0;
            // Same sizes as the field initialisers: three slots and eight data bytes.
            liste_indice_global_AFFICHE = new int[2 + 1];
            time_recording = 0;
            PID_valeur = new int[7 + 1];

            // The gauge window opens at the main window's current left and top coordinates.
            Point pos = new Point();
            pos.X = Application.Current.MainWindow.Left;
            pos.Y = Application.Current.MainWindow.Top;
            Fenetre_Jauge = new Window_Jauge(reportChannel, pos);
        }
#endregion

        #region fonction appelé par les evenement 
        /// <summary>
        /// load event, initialise the graphic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Load_window(object sender, RoutedEventArgs e)
        {            
            //clean the history_navitation
            while (NavigationService.CanGoBack)
            {
                // Removes every back entry, so the journal holds no earlier page and Back is
                // unavailable; Leaving is the way out of this page.
                NavigationService.RemoveBackEntry();
            }
                Fenetre_Jauge.Show();

            //create a new graph function requete
            System.Windows.Forms.Integration.WindowsFormsHost win = new System.Windows.Forms.Integration.WindowsFormsHost();    // Create the host for the Windows Forms control
            // The ZedGraph control is a WinForms control, so it sits inside a WindowsFormsHost
            // that is added to chartGrid.
            GraphCSharpControl = new WindowsFormsZedGraph.ZedGraphUserControl();
            GraphCSharpControl.EnableZoom = true;
            win.Child = GraphCSharpControl;
            chartGrid.Children.Add(win);
            // Sized 20 pixels smaller than the grid in each direction; Convert.ToInt16 throws if
            // the grid is wider or taller than 32767.
            GraphCSharpControl.Width = Convert.ToInt16(chartGrid.ActualWidth)-20;
            GraphCSharpControl.Height = Convert.ToInt16(chartGrid.ActualHeight)-20;
            GraphCSharpControl.Refresh();

            Variables_globales.texte_bargraph(Resources_french.txt_connect, false);
            Variables_globales.texte_bargraph(Resources_french.txt_connecter, false);
            Variables_globales.texte_bargraph(Resources_french.txt_connect, false);
            // j counts available PIDs and is the next free position in liste_indice_global, so
            // selector item k maps to liste_indice_global[k].
            int j=0;
            ok_Lancement = true;
            // Start tick for the ElapsedMs of the USBCAN_2A and GODIAG_J2534 paths, so their times
            // count from page load.
            Temps_depart=DateTime.Now.Ticks;
            
            for (int i = 0; i < Variables_globales.name_PID_.Length; i++)
            {
				//expression to initialise the gauge and combobox
                if (Variables_globales.PID_available[Variables_globales.Analyse_string(Variables_globales.name_PID_[i])] == true)
                {
                    // Availability is looked up by Analyse_string of the PID name, and only
                    // flagged PIDs get an item, in all three selectors at once. Example: if only
                    // the PIDs at global indices 3 and 7 are available, liste_indice_global starts
                    // 3, 7 and each selector has two items.
                    liste_indice_global[j] = i;
                    firstSeriesSelector.Items.Add(Variables_globales.desciption_PID_[i]);
                    secondSeriesSelector.Items.Add(Variables_globales.desciption_PID_[i]);
                    thirdSeriesSelector.Items.Add(Variables_globales.desciption_PID_[i]);
                    j++;
                }
            }
            // No PID available: each selector gets one placeholder item mapped to global index 0,
            // so the slot setup below can still index the tables, and ok_Lancement blocks polling.
            if(j==0)
            {
                firstSeriesSelector.Items.Add(Resources_french.Not_variable_avalaible);
                secondSeriesSelector.Items.Add(Resources_french.Not_variable_avalaible);
                thirdSeriesSelector.Items.Add(Resources_french.Not_variable_avalaible);
                liste_indice_global[j] = 0; 
				ok_Lancement= false;
            }
            
            // Slot 0 takes the first available PID; its label, mapping and series are set here
            // directly.
            firstSeriesSelector.SelectedIndex = 0;
            firstUnitLabel.Content = Variables_globales.unit_PID[liste_indice_global[0]];
            liste_indice_global_AFFICHE[0] = liste_indice_global[0];
            Variable1 = new DataSeries(Variables_globales.desciption_PID_[liste_indice_global[0]],
                Variables_globales.unit_PID[liste_indice_global[0]]);
            // With fewer than three items the later slots reuse the last item: 2 items give a = 1
            // and b = 1, and 1 item gives a = b = 0, so two or three slots then poll the same PID.
            int a = Math.Min(1, secondSeriesSelector.Items.Count - 1);
            secondSeriesSelector.SelectedIndex = a;
            secondUnitLabel.Content = Variables_globales.unit_PID[liste_indice_global[a]];
            liste_indice_global_AFFICHE[1] = liste_indice_global[a];
            Variable2 = new DataSeries(Variables_globales.desciption_PID_[liste_indice_global[a]],
                Variables_globales.unit_PID[liste_indice_global[a]]);
            int b = Math.Min(2, thirdSeriesSelector.Items.Count - 1);
            thirdSeriesSelector.SelectedIndex = b;
            thirdUnitLabel.Content = Variables_globales.unit_PID[liste_indice_global[b]];
            liste_indice_global_AFFICHE[2] = liste_indice_global[b];
            Variable3 = new DataSeries(Variables_globales.desciption_PID_[liste_indice_global[b]],
                Variables_globales.unit_PID[liste_indice_global[b]]);           
            // Clears the curve list and sets the chart titles from slot 0 before any data arrives.
            ZedGraph_dessine_graph();
            if (ok_Lancement)
            {
                // The interface is opened before the worker starts, because the first pass of the
                // loop reads from it.
                switch (Variables_globales.InterfaceSelectionnee)
                {                    
                    case Variables_globales.Interface.USBCAN_2A:
                       CanAdapter.OpenDeviceCAN(CanAdapter.DevType, CanAdapter.DevIndex, CanAdapter.CANIndex);//Ouvre le peripherique CAN
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        // GODIAG_J2534 is opened, its buffer cleared, then opened again;
                        // RunWorkerCompleted repeats the same sequence.
                        Variables_globales.Open_device_godiag_api();
                        Variables_globales.clear_buffer_api();
                        Variables_globales.Open_device_godiag_api();
                        break;
                    default:
                       Variables_globales.jbSerialPort.Open_port();
                        break;
                }

                // The loop flag must be true before RunWorkerAsync, otherwise DoWork would return
                // at once.
                Boucle_Monitor = true;
                Fenetre_Jauge.Show();
                isSessionActive=true;
                // A new worker is created on each load, with both handlers attached before it
                // starts.
                BackgroundWorker_requete = new BackgroundWorker();          
                BackgroundWorker_requete.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
                BackgroundWorker_requete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
                BackgroundWorker_requete.RunWorkerAsync();
                // Recording can only be started once polling is running.
                recordButton.IsEnabled = true;
            }
            else
                System.Windows.MessageBox.Show(Resources_french.NO_SYNCHRONISATION_POSSIBLE, Resources_french.SYNCHRONISATION, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      
        /// <summary>
        /// loop updating the data from obd port AND requests
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds the reply text and its ElapsedMs between the receive and the hand-off to the
            // UI thread.
            TimedLine Tabaff_Monitor_temp = default(TimedLine);
            // Acqui_label is wrapped in SampleUpdateDelegate so Dispatcher.Invoke can run it on
            // the UI thread.
            SampleUpdateDelegate update_display = new SampleUpdateDelegate(Acqui_label);

            // Each pass first reads the reply to the previous request and only then sends the next
            // one, so one request is outstanding at a time.
            while (Boucle_Monitor)
            {
                #region multiplex request
                string requete_texte;
                switch (Variables_globales.InterfaceSelectionnee)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        // USBCAN_2A writes the reply text through an out argument; modeX is passed
                        // through unchanged.
                        CanAdapter.CAN_Receiv(CanAdapter.DevType, CanAdapter.DevIndex, (uint)CanAdapter.CANIndex, out Tabaff_Monitor_temp.Text, Variables_globales.modeX);
                        temps_arrive = DateTime.Now.Ticks;
                        // Ticks are 100 ns, so dividing by 10000 gives milliseconds since page
                        // load: 25 000 000 ticks become 2500 ms.
                        Tabaff_Monitor_temp.ElapsedMs = (uint)((temps_arrive - Temps_depart) / 10000);
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        Tabaff_Monitor_temp = Variables_globales.communicate_precommand_api();
                        temps_arrive = DateTime.Now.Ticks;
                        Tabaff_Monitor_temp.ElapsedMs = (uint)((temps_arrive - Temps_depart) / 10000);
                        break;
                    default:
                        // On this path ElapsedMs comes from Communicate_Precommand_ELM itself, not
                        // from Temps_depart.
                        Tabaff_Monitor_temp = Variables_globales.Communicate_Precommand_ELM();
                        break;
                }

                // Invoke blocks until Acqui_label has finished on the UI thread, so the decode
                // still sees this pass's Indice_requete_OLD before the loop changes it below.
                Dispatcher.Invoke(update_display, Tabaff_Monitor_temp.ElapsedMs, Tabaff_Monitor_temp.Text);

                // The request is cmd_mod_ followed by the slot's PID name, or the literal "ALL"
                // when that name is "ALL_MODES".
                if (Variables_globales.name_PID_[liste_indice_global_AFFICHE[indice_requete]] != "ALL_MODES")
                    requete_texte = Variables_globales.cmd_mod_+ Variables_globales.name_PID_[liste_indice_global_AFFICHE[indice_requete]];
                else
                    requete_texte = "ALL";
                 // The request goes through the same interface that Load_window opened.
                 switch (Variables_globales.InterfaceSelectionnee)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CAN_SEND(
                                CanAdapter.DevType,
                                CanAdapter.DevIndex,
                                (uint)CanAdapter.CANIndex,
                                requete_texte);                            
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.send_request_api(requete_texte);
                            break;
                        default:
                            Variables_globales.jbSerialPort.ENVOYER_REQUESTE(requete_texte);
                            break;
                    }
               
                // Status text shows the request just sent.
                Variables_globales.texte_bargraph(Resources_french.New_Request+requete_texte, true);

                //loop selection
                Indice_requete_OLD = indice_requete;
                // Indice_requete_OLD now names the slot just requested. Next slot: from 0 go to 1
                // if isFirstCycleEnabled, else to 2 if isSecondCycleEnabled, else stay at 0; from
                // 1 go to 2 if isSecondCycleEnabled, else to 0; from 2 go back to 0. Both flags
                // true give 0,1,2,0…; first false and second true give 0,2,0,2…; both false give
                // 0,0,0….
                switch (indice_requete)
                {
                    case 0:
                        if (isFirstCycleEnabled)
                            indice_requete = 1;
                        else if (isSecondCycleEnabled)
                            indice_requete = 2;
                        else
                            indice_requete = 0;
                        break;
                    case 1:
                        if (isSecondCycleEnabled)
                            indice_requete = 2;
                        else
                            indice_requete = 0;
                        break;
                    case 2:
                        indice_requete = 0;
                        break;
                }
                #endregion
            }
        }
        /// <summary>
        /// on Backgroud closing, update the status and hand the interface back to the device layer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns, either because Boucle_Monitor was
            // cleared or because DoWork threw; e.Error is not read here.
            Variables_globales.texte_bargraph(Resources_french.NO_connect, false);

            // The interface is opened again with the same calls per interface as in Load_window.
            switch (Variables_globales.InterfaceSelectionnee)
            {                                   
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.OpenDeviceCAN(CanAdapter.DevType, CanAdapter.DevIndex, CanAdapter.CANIndex);//Ouvre le peripherique CAN
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.Open_device_godiag_api();
                    Variables_globales.clear_buffer_api();
                    Variables_globales.Open_device_godiag_api();
                    break;
                default:
                    Variables_globales.jbSerialPort.Open_port();
                    break;
            }
        }
        /// <summary>
        /// go back to the main menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Leaving(object sender, System.Windows.RoutedEventArgs e)
        {
            // Navigating away does not itself touch Boucle_Monitor or the gauge window; both are
            // handled in Window_Closed.
            MenuPrincipal Next_page = new MenuPrincipal();
            NavigationService.Navigate(Next_page);
        }
       /// <summary>
        /// Change zedgraphs size
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        // The try absorbs any exception here, such as a size change before Load_window has created
        // the control, or the overflow from Convert.ToInt16 on very large sizes.
        try{
            GraphCSharpControl.Width = Convert.ToInt16(chartGrid.ActualWidth)-20;
            GraphCSharpControl.Height = Convert.ToInt16(chartGrid.ActualHeight)-20;
             GraphCSharpControl.Refresh();
             }
        catch{
        }
    }
         /// <summary>
         /// ZedGraph initialisation and management
       /// </summary>
        void ZedGraph_dessine_graph()
        {
            // Only resets the chart: the curve list is cleared and the titles come from Variable1;
            // no points are added.
            GraphPane graph_request = GraphCSharpControl.GraphPane;

            // Get a reference to the CurveList
            graph_request.CurveList.Clear();
                      
            // Set the Titles
            graph_request.Title.Text = Variable1.GetLabel();
            graph_request.XAxis.Title.Text = Resources_french.time_graph;
            graph_request.YAxis.Title.Text = Variable1.GetUnit();            
        }
        /// <summary>
        /// Redraws the one series picked by chartModeSelector (0, 1 or 2 for Variable1, Variable2
        /// or Variable3), keeping only its last 60 seconds. Titles are set before the empty check,
        /// so an empty series leaves a titled chart with no curve. Any exception is swallowed.
        /// </summary>
        void Update_graph()
        {
        try
        {
            // Count_value is the number of points in the chosen series; Count_value_60 is the
            // number of leading points older than the 60-second window.
            int Count_value = 0,Count_value_60 = 0;
            GraphPane graph_request = GraphCSharpControl.GraphPane;
             // Get a reference to the CurveList
            graph_request.CurveList.Clear();
 
            //title
            PointPairList list_request2 = new PointPairList();
           graph_request.XAxis.Title.Text = Resources_french.time_graph;

           list_request2.Clear();
            string curve_label = string.Empty;
            // An index outside 0–2 matches no case and leaves an empty list and label; the count
            // check further down then returns before the axes are set.
            switch (chartModeSelector.SelectedIndex)
            {               
                case 0://variable 1
                    {
                        curve_label = Resources_french.tag7;
                        graph_request.Title.Text = Variable1.GetLabel();
                        graph_request.YAxis.Title.Text = Variable1.GetUnit();                        
                        Count_value= Variable1.GetValues().Count;
                        // No points yet: return with the curve list already cleared.
                        if (Count_value == 0)
                            return;

                        Variables_globales.texte_bargraph(Resources_french.tag7 + Count_value.ToString(), false);

                        // Once the newest point is past 60 s, points that are 60 s or more older
                        // than it are skipped. Times are assumed to grow, so the count stops at
                        // the first point inside the window. Example: times 0, 20, 40, 61, 70 give
                        // a limit of 10, so only 0 is skipped and 20, 40, 61, 70 are plotted.
                        if (Variable1.GetTimes()[Count_value - 1] > 60)
                        {
                            Count_value_60 = 0;
                            foreach (double value in Variable1.GetTimes())
                            {
                                if (value > Variable1.GetTimes()[Count_value - 1] - 60)
                                   break;
                                Count_value_60++;
                            }
                            // Copies from the first point inside the window up to the newest.
                            for (int j = Count_value_60; j < Count_value; j++)
                            {
                                list_request2.Add(Variable1.GetTimes()[j], Variable1.GetValues()[j]);
                            }
                        }
                        else
                        {//if only X variables are collected in the graph, display them
                            // Until 60 s have passed, every point is plotted.
                            for (int i = 0; i < Count_value; i++)
                            {
                                list_request2.Add(Variable1.GetTimes()[i], Variable1.GetValues()[i]);
                            }
                        }
                        break;
                    }
                case 1:
                    {
                        curve_label = Resources_french.tag4;
                        graph_request.Title.Text = Variable2.GetLabel();
                        graph_request.YAxis.Title.Text = Variable2.GetUnit();
                        Count_value= Variable2.GetValues().Count;
                        if (Count_value == 0)
                            return;

                        Variables_globales.texte_bargraph(Resources_french.tag4+ Count_value.ToString(), false);

                        // Same 60-second trimming as case 0, applied to Variable2.
                        if (Variable2.GetTimes()[Count_value - 1] > 60)
                        {
                            Count_value_60 = 0;
                            foreach (double value in Variable2.GetTimes())
                            {
                                if (value > Variable2.GetTimes()[Count_value - 1] - 60)
                                    break;
                                Count_value_60++;
                            }
                            for (int j = Count_value_60; j < Count_value; j++)
                            {
                                list_request2.Add(Variable2.GetTimes()[j], Variable2.GetValues()[j]);
                            }
                        }
                        else
                        {//if only X variables are collected in the graph, display them
                            for (int i = 0; i < Count_value; i++)
                            {
                                list_request2.Add(Variable2.GetTimes()[i], Variable2.GetValues()[i]);
                            }
                        }
                        break;
                    }
                case 2:
                    {
                        curve_label = Resources_french.tag8;
                        graph_request.Title.Text = Variable3.GetLabel();
                        graph_request.YAxis.Title.Text = Variable3.GetUnit();
                        Count_value= Variable3.GetValues().Count;
                        if (Count_value == 0)
                            return;

                        Variables_globales.texte_bargraph(Resources_french.tag8 + Count_value.ToString(), false);

                        // Same 60-second trimming as case 0, applied to Variable3.
                        if (Variable3.GetTimes()[Count_value - 1] > 60)
                        {
                            Count_value_60 = 0;
                            foreach (double value in Variable3.GetTimes())
                            {
                                if (value > Variable3.GetTimes()[Count_value - 1] - 60)
                                    break;
                                Count_value_60++;
                            }
                            for (int j = Count_value_60; j < Count_value; j++)
                            {
                                list_request2.Add(Variable3.GetTimes()[j], Variable3.GetValues()[j]);
                            }
                        }
                        else
                        {//if only X variables are collected in the graph, display them
                            for (int i = 0; i < Count_value; i++)
                            {
                                list_request2.Add(Variable3.GetTimes()[i], Variable3.GetValues()[i]);
                            }
                        }
                        break;
                    }
            }           

            // The trimmed points form a single red curve without symbols.
            graph_request.AddCurve(curve_label, list_request2, System.Drawing.Color.Red, ZedGraph.SymbolType.None);
                        
            graph_request.XAxis.MajorGrid.IsVisible = true;
            graph_request.YAxis.MajorGrid.IsVisible = true;
            graph_request.YAxis.Scale.FontSpec.FontColor = System.Drawing.Color.Black;
            graph_request.YAxis.Title.FontSpec.FontColor = System.Drawing.Color.Black;
            graph_request.YAxis.MajorGrid.IsZeroLine = true; 
            graph_request.XAxis.MajorGrid.IsZeroLine = true; 
            // Y limits follow the data; X limits are set by hand below.
            graph_request.YAxis.Scale.MinAuto = true;
            graph_request.YAxis.Scale.MaxAuto = true;
            graph_request.XAxis.Scale.MinAuto = false;
            graph_request.XAxis.Scale.MaxAuto = false;
            if (list_request2.Count == 0)
                return;
            // While the newest time is under 60 s, the X axis shows 0–60; after that it slides.
            // Example: a newest time of 70.4 gives Max = 71 (rounded, plus one) and Min = 10.4.
            if (list_request2[list_request2.Count - 1].X < 60)
            {
                graph_request.XAxis.Scale.Min = 0;
                graph_request.XAxis.Scale.Max = 60;
            }
            else
            {
                graph_request.XAxis.Scale.Max = Math.Round(list_request2[list_request2.Count - 1].X) + 1;
                graph_request.XAxis.Scale.Min = list_request2[list_request2.Count - 1].X - 60;
            }
              
            // Fill the axis background with a gradient
            graph_request.Fill = new Fill(System.Drawing.Color.White, System.Drawing.Color.LightGray, 45.0f);
                       
            // Add a text box
            TextObj text = new TextObj(Resources_french.txt_info, 0.20f, 0.30f, ZedGraph.CoordType.AxisXYScale);            
            text.Location.AlignH= ZedGraph.AlignH.Center;
            text.Location.AlignV = ZedGraph.AlignV.Bottom;
            // AxisXYScale means axis scale units, so the text box is anchored at x = 0.20 and y =
            // 0.30 on the scales, centred and bottom-aligned there.
            graph_request.GraphObjList.Add(text);            
            GraphCSharpControl.Rafraichit_Toi();
            }
            catch
            {
            }
        }
    
       /// <summary>
       /// select variable 1 in combobox
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        void ComboBox_Requete_1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 means no item is selected, so there is no mapping to read.
            if (firstSeriesSelector.SelectedIndex == -1)
                return;

            // The item index is turned into a global PID index, and slot 0 uses that PID from its
            // next request. A reply still pending for the old PID is decoded against the new one.
            int indice = liste_indice_global[firstSeriesSelector.SelectedIndex];
                liste_indice_global_AFFICHE[0] = indice;

            firstSeriesSelector.Text = Variables_globales.desciption_PID_[indice];
            firstUnitLabel.Content = Variables_globales.unit_PID[indice];

            firstValueBox.Text = string.Empty;           
            // A fresh series drops the points of the previous PID, so the graph for this slot
            // starts empty.
            Variable1 = new DataSeries(Variables_globales.desciption_PID_[indice],
                Variables_globales.unit_PID[indice]);
            // The report lists the description, unit, tel_mode, tel_PID and telregister of the
            // selected PID, one per line.
            string texte_debut = Resources_french.Selected + Variables_globales.desciption_PID_[indice] + "\n" + Variables_globales.unit_PID[indice] + "\n" + Variables_globales.tel_mode[indice].ToString() + "\n" + Variables_globales.tel_PID[indice].ToString() + "\n" + Variables_globales.telregister[indice].ToString();
            LogEventArgs info_PID = new LogEventArgs(texte_debut);
            reportChannel.Send(info_PID);          
        }
        /// <summary>
         /// select variable 2 in combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ComboBox_Requete_2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (secondSeriesSelector.SelectedIndex == -1)
                return;

            // Same steps as the first selector, for slot 1.
            int indice = liste_indice_global[secondSeriesSelector.SelectedIndex];
                liste_indice_global_AFFICHE[1] = indice;
            
            secondSeriesSelector.Text = Variables_globales.desciption_PID_[indice];                      
            secondUnitLabel.Content = Variables_globales.unit_PID[indice];        
            secondValueBox.Text = string.Empty;
            // A fresh series empties the history of slot 1.
            Variable2 = new DataSeries(Variables_globales.desciption_PID_[indice],
                Variables_globales.unit_PID[indice]);
            string texte_debut = Resources_french.Selected + Variables_globales.desciption_PID_[indice]
                + "\n" + Variables_globales.unit_PID[indice] + "\n" + Variables_globales.tel_mode[indice].ToString()
                + "\n" + Variables_globales.tel_PID[indice].ToString() + "\n" + Variables_globales.telregister[indice].ToString();
            LogEventArgs info_PID = new LogEventArgs(texte_debut);
            reportChannel.Send(info_PID);
           
        }
        
        /// <summary>
      /// select variable 3 in combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ComboBox_Requete_3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (thirdSeriesSelector.SelectedIndex == -1)
                return;

            // Same steps as the first selector, for slot 2.
            int indice = liste_indice_global[thirdSeriesSelector.SelectedIndex];
                liste_indice_global_AFFICHE[2] = indice;
            
            thirdSeriesSelector.Text = Variables_globales.desciption_PID_[indice];                   
            thirdUnitLabel.Content = Variables_globales.unit_PID[indice];   
            thirdValueBox.Text = string.Empty; 
            // A fresh series empties the history of slot 2.
            Variable3 = new DataSeries(Variables_globales.desciption_PID_[indice],
                Variables_globales.unit_PID[indice]); 
            string texte_debut = Resources_french.Selected + Variables_globales.desciption_PID_[indice]
                + "\n" + Variables_globales.unit_PID[indice] + "\n" + Variables_globales.tel_mode[indice].ToString()
                + "\n" + Variables_globales.tel_PID[indice].ToString() + "\n" + Variables_globales.telregister[indice].ToString();
            LogEventArgs info_PID = new LogEventArgs(texte_debut);
            reportChannel.Send(info_PID);
        }
        /// <summary>
        /// method to decompose CAN project to show the values in the gauges and in the request windows
        /// </summary>
        /// <param name="time_acqui"></param>
        /// <param name="receiv_string"></param>
        void Recuperation_code_CAN(uint time_acqui, string receiv_string)
        {
            // ElapsedMs becomes seconds for the X value: 2500 gives 2.5.
            PID_TextBox_resulatat_double = Convert.ToDouble(time_acqui) / 1000;
            receiv_string = receiv_string.Trim();
            PID_TextBox_resulatat_string = receiv_string;
            string Var_temp2 = receiv_string;
            // Each refusal below sets Valeur_lu to false and the value to 0, then returns before
            // anything is displayed or recorded.
            if (receiv_string == string.Empty)
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }
            // Number of data bytes expected for the PID of the replied slot; it is nonzero here,
            // since Acqui_label sends zero-byte PIDs to Recuperation_code_OBD.
            int nombre_valeur = Variables_globales.nombre_data[liste_indice_global_AFFICHE[Indice_requete_OLD]];
            // A reply is "41 " plus the two-character PID name (5 characters), then " XX" for each
            // byte. Example: 2 bytes need 5 + 6 = 11 characters, as in "41 PP AA BB".
            int longueur_message = 5 + 3 * nombre_valeur;
            if (receiv_string.Length < longueur_message)
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }
            // The first five characters must equal "41 " plus the slot's PID name, so a reply for
            // another PID is refused.
            string Var_temp = receiv_string.Substring(0, 5);
            string Var_temp3 = "41 " + Variables_globales.name_PID_[liste_indice_global_AFFICHE[Indice_requete_OLD]];
            if (Var_temp != Var_temp3)
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }
            
            // Skips the prefix and the space after it, so data byte i starts at 3·i. Example: "AA
            // BB" gives byte 0 from index 0 and byte 1 from index 3.
            Var_temp2 = receiv_string.Substring(6, receiv_string.Length - 6);

            // Each two-character pair is converted by Analyse_string; the length check above
            // ensures there are enough characters for nombre_valeur bytes.
            for (int i = 0; i < nombre_valeur; i++)
                PID_valeur[i] = Variables_globales.Analyse_string(Var_temp2.Substring(3 * i, 2));

            int value = Variables_globales.Analyse_string(Variables_globales.name_PID_[liste_indice_global_AFFICHE[Indice_requete_OLD]]);
            
            // The switch is keyed on what Analyse_string returns for the slot's PID name. Every
            // divisor is a double, so the fraction is kept: A=200 in A*100/255.0 gives 78.43. A key
            // with no case gives 0, which is still recorded as a reading.
            switch (value)
            {
                case 0x04://"Calculated engine load value"
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x05://"Engine coolant temperature"
                    PID_TextBox_resulatat_double2 = PID_valeur[0] - 40;
                    break;
                case 0x06://"Short term fuel trim - Bank 1"
                    // A=100 gives -2800/128.0 = -21.875.
                    PID_TextBox_resulatat_double2 = (PID_valeur[0] - 128) * 100 / 128.0;
                    break;
                case 0x07://"Long term fuel trim - Bank 1"
                    PID_TextBox_resulatat_double2 = (PID_valeur[0] - 128) * 100 / 128.0;
                    break;
                case 0x08://"Short term fuel trim - Bank 2"
                    PID_TextBox_resulatat_double2 = (PID_valeur[0] - 128) * 100 / 128.0;
                    break;
                case 0x09://"Long term fuel trim - Bank 2"
                    PID_TextBox_resulatat_double2 = (PID_valeur[0] - 128) * 100 / 128.0;
                    break;
                case 0x0a://"Fuel pressure"
                    // Integer result: A = 100 gives 300.
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 3;
                    break;
                case 0x0b://"Intake manifold absolute pressure"
                    PID_TextBox_resulatat_double2 = PID_valeur[0];
                    break;
                case 0x0c://"Engine RPM"
                    // A = 26 and B = 248 give (6656 + 248) / 4.0 = 1726.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 4.0;
                    break;
                case 0x0d://"Vehicle speed" "Km/h"
                    PID_TextBox_resulatat_double2 = PID_valeur[0];
                    break;
                case 0x0e://"Timing advance"
                    // A=129 gives 64.5-64 = 0.5.
                    PID_TextBox_resulatat_double2 = (PID_valeur[0] / 2.0) - 64;
                    break;
                case 0x0f://"Intake air temperature"
                    PID_TextBox_resulatat_double2 = PID_valeur[0] - 40;
                    break;
                case 0x10: //"MAF air flow rate"
                    // A*256+B = 1000 gives 10.0.
                    PID_TextBox_resulatat_double2 = ((256 * PID_valeur[0]) + PID_valeur[1]) / 100.0;
                    break;
                case 0x11: //"Throttle position"
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x14://"Oxygen Sensor 1",
                    // A = 180 gives 0.9.
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x15://"Oxygen Sensor 2",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x16://"Oxygen Sensor 3",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x17://"Oxygen Sensor 4",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x18://"Oxygen Sensor 5",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x19://"Oxygen Sensor 6",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x1a://"Oxygen Sensor 7",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x1b://"Oxygen Sensor 8",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.005;
                    break;
                case 0x1f://"Time since engine start",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]);
                    break;
                case 0x21://"Distance traveled with malfunction indicator on",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]);
                    break;
                case 0x22://"Fuel rail pressure",
                    // A*256+B = 1000 gives 79.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 0.079;
                    break;
                case 0x23://"Fuel rail gauge pressure",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 10;
                    break;
                case 0x24://"Oxygen Sensor 1" "Equivalence Ratio"
                    // A*256+B = 32768 gives 0.999424.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x25://"Oxygen Sensor 2" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x26://"Oxygen Sensor 3" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x27://"Oxygen Sensor 4" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x28://"Oxygen Sensor 5" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x29://"Oxygen Sensor 6" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x2a://"Oxygen Sensor 7" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x2b://"Oxygen Sensor 8" "Equivalence Ratio"
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x2c://"Commanded EGR"
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x2d://"EGR error",
                    // A = 128 gives 0, and A = 0 gives -100.
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 0.78125 - 100;
                    break;
                case 0x2e://"Commanded evaporative purge",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x2f://"Fuel tank level input",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x31://"Distance traveled since codes cleared",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]);
                    break;
                case 0x32://"Evap. System Vapor Pressure",
                    // The sum is divided by 4.0 and then 8.192 is added: 0 gives 8.192, and 400
                    // gives 108.192.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 4.0 + 8.192;
                    break;
                case 0x33://"Barometric pressure",
                    PID_TextBox_resulatat_double2 = PID_valeur[0];
                    break;
                case 0x34://"Oxygen Sensor 1 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x35://"Oxygen Sensor 2 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x36://"Oxygen Sensor 3 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x37://"Oxygen Sensor 4 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x38://"Oxygen Sensor 5 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x39://"Oxygen Sensor 6 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x3a://"Oxygen Sensor 7 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x3b://"Oxygen Sensor 8 AB",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x3c://"Catalyst TemperatureBank 1-Sensor 1",
                    // (A*256+B)/10 before 40 is subtracted: 1000 gives 60.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 10.0 - 40;
                    break;
                case 0x3d://"Catalyst TemperatureBank 2-Sensor 1",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 10.0 - 40;
                    break;
                case 0x3e://"Catalyst TemperatureBank 1-Sensor 2",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 10.0 - 40;
                    break;
                case 0x3f://"Catalyst TemperatureBank 2-Sensor 2",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 10.0 - 40;
                    break;
                case 0x42://"Control module voltage",
                    // 12500 gives 12.5.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) / 1000.0;
                    break;
                case 0x43://"Absolute Load Value",
                    // The product is computed as an int before the division: A*256+B = 255 gives
                    // 100.
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 100 / 255.0;
                    break;
                case 0x44://"Commanded Equivalence Ratio',
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]) * 3.05e-005;
                    break;
                case 0x45://"Relative throttle position",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x46://"Ambient air temperature",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] - 40;
                    break;
                case 0x47://"Absolute throttle position B",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x48://"Absolute throttle position C",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x49://"Absolute throttle position D",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x4a: //"Absolute throttle position E",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x4b://"Absolute throttle position F",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x4c://"Commanded throttle actuator",
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                case 0x4d://"Time run with MIL on",
                    PID_TextBox_resulatat_double2 = ((PID_valeur[0] * 256) + PID_valeur[1]);
                    break;
                case 0x50:
                    PID_TextBox_resulatat_double2 = PID_valeur[0] * 100 / 255.0;
                    break;
                default:
                    PID_TextBox_resulatat_double2 = 0;
                    break;
            }
            //bar grep1
            switch (Indice_requete_OLD)
            {
                // The value goes to the replied slot's box and series, with the reply time in
                // seconds as X.
                case 0:
                    firstValueBox.Text = PID_TextBox_resulatat_double2.ToString();                    
                    Variable1.AddPoint(PID_TextBox_resulatat_double,PID_TextBox_resulatat_double2);
                    // Only during a session is the value also sent to reportChannel, with a tag
                    // for each slot.
                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph1 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag7 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);
                    break;
                case 1:
                    secondValueBox.Text = PID_TextBox_resulatat_double2.ToString();                    
                    Variable2.AddPoint(PID_TextBox_resulatat_double, PID_TextBox_resulatat_double2);
                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph4 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag4 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);
                    break;
                case 2:
                    thirdValueBox.Text = PID_TextBox_resulatat_double2.ToString();                    
                    Variable3.AddPoint(PID_TextBox_resulatat_double, PID_TextBox_resulatat_double2);
                    Variables_globales.texte_bargraph(Resources_french.tag7 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);

                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph5 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag8 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);

                    break;
            }

            // Redraws after each accepted reading, whichever slot it belongs to, but only the
            // series picked in chartModeSelector is drawn.
            Update_graph();
            
            if (Enregistre)
            {               
                string Value_Finalise;
                DateTime t1 = DateTime.Now;
                // Seconds since recording started, built from field-by-field differences whose
                // negative parts cancel. Example: start 10:00:59.900 and now 10:01:00.100 give 60
                // − 59 − 0.8 = 0.2.
                double tt1 = (t1.Day - time_acquisition_DEBUT.Day) * 24 * 3600 +
                    (t1.Hour - time_acquisition_DEBUT.Hour) * 3600 +
                    (t1.Minute - time_acquisition_DEBUT.Minute) * 60 +
                    (t1.Second - time_acquisition_DEBUT.Second) +
                    (t1.Millisecond - time_acquisition_DEBUT.Millisecond) / 1000.0;

                // The reading's value, unit and description are appended to their buffers, each
                // followed by ';'.
                name_SAVE = name_SAVE + PID_TextBox_resulatat_double2.ToString() + ";";
                unit_SAVE = unit_SAVE + Variables_globales.unit_PID[liste_indice_global_AFFICHE[Indice_requete_OLD]] + ";";
                tram_SAVE = tram_SAVE + Variables_globales.desciption_PID_[liste_indice_global_AFFICHE[Indice_requete_OLD]] + ";";

                // The counter holds the number of readings already buffered, so the third reading
                // completes the line, which is written and the buffers emptied.
                if (time_recording == 2)
                {
                    // Line layout: time;value1;value2;value3;unit1;unit2;unit3;desc1;desc2;desc3;
                    // with the time of the third reading. The three readings come from whichever
                    // slots replied, so with cycles paused they can all be from slot 0.
                    Value_Finalise = tt1.ToString() + ";" + name_SAVE + unit_SAVE + tram_SAVE;
                    // The file is opened in append mode and closed for each line.
                    StreamWriter YY2 = new StreamWriter(time_SAVE, true);
                    YY2.WriteLine(Value_Finalise);
                    YY2.Close();

                    tram_SAVE = string.Empty;
                    unit_SAVE = string.Empty;
                    name_SAVE = string.Empty;
                    time_recording = 0;
                }
                else
                    time_recording++;                
            }

            // Marks the reply as accepted for Acqui_label's status message.
            Valeur_lu = true;
        }
               
        /// <summary>
        /// method to decompose OBD project to show the values in the gauges and in the request windows
        /// </summary>
        /// <param name="time_acqui"></param>
        /// <param name="receiv_string"></param>
        void Recuperation_code_OBD(uint time_acqui, string receiv_string)
        {
            // Same timestamp and refusal handling as Recuperation_code_CAN, but the reply is
            // voltage text rather than data bytes.
            PID_TextBox_resulatat_double = Convert.ToDouble(time_acqui) / 1000;
            receiv_string = receiv_string.Trim();
            PID_TextBox_resulatat_string = receiv_string;
            string Var_temp2 = receiv_string;
            if (receiv_string == string.Empty)
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }
            int nombre_valeur = Variables_globales.nombre_data[liste_indice_global_AFFICHE[Indice_requete_OLD]];
            // Four characters is the shortest reply taken, such as "9.5V".
            int longueur_message = 4 ;
            if (receiv_string.Length < longueur_message)
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }

            // A voltage reply such as "12.6V" must hold a 'V' and a '.'.
            if (!receiv_string.Contains("V") || !receiv_string.Contains("."))
            {
                Valeur_lu = false;
                PID_TextBox_resulatat_double2 = 0;
                return;
            }
            else
            {
                //volt case : need format "9.5 V"
            //elm327 bug : doesnt shown correct response - let's try to convert
            string Var_temp = receiv_string.Replace('V',' ').Trim();
            // Each 'V' has become a space and been trimmed off, so "12.6V" and "12.6 V" both reach
            // the conversion as "12.6".
            try
            {
                //detects the "." to replace with a good coma symbol for conversion
                // The dot is the decimal point whatever the culture: "12.65V" gives 12.65. A reply
                // that is not a number is refused in the catch.
                PID_TextBox_resulatat_double2 = Convert.ToDouble(Var_temp, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                    Valeur_lu = false;
                    PID_TextBox_resulatat_double2 = 0;
                return;
            }
            }

            //bar grep1
            switch (Indice_requete_OLD)
            {
                // Display, report, graph and recording steps match those in Recuperation_code_CAN.
                case 0:
                    firstValueBox.Text = PID_TextBox_resulatat_double2.ToString();
                    Variable1.AddPoint(PID_TextBox_resulatat_double, PID_TextBox_resulatat_double2);
                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph1 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag7 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);
                    break;
                case 1:
                    secondValueBox.Text = PID_TextBox_resulatat_double2.ToString();
                    Variable2.AddPoint(PID_TextBox_resulatat_double, PID_TextBox_resulatat_double2);
                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph4 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag4 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);
                    break;
                case 2:
                    thirdValueBox.Text = PID_TextBox_resulatat_double2.ToString();
                    Variable3.AddPoint(PID_TextBox_resulatat_double, PID_TextBox_resulatat_double2);
                    Variables_globales.texte_bargraph(Resources_french.tag7 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);

                    if (isSessionActive)
                    {
                        LogEventArgs tempindex_data = new LogEventArgs(Resources_french.tag_graph5 + PID_TextBox_resulatat_double2.ToString());
                        reportChannel.Send(tempindex_data);
                    }
                    Variables_globales.texte_bargraph(Resources_french.tag8 + PID_TextBox_resulatat_double.ToString() + Resources_french.tag11 + PID_TextBox_resulatat_double2.ToString(), false);
                    break;
            }
            Update_graph();

            // The recording buffers are shared with Recuperation_code_CAN, so a file line can mix
            // readings from both decoders.
            if (Enregistre)
            {
                string Value_Finalise;
                DateTime t1 = DateTime.Now;
                double tt1 = (t1.Day - time_acquisition_DEBUT.Day) * 24 * 3600 +
                    (t1.Hour - time_acquisition_DEBUT.Hour) * 3600 +
                    (t1.Minute - time_acquisition_DEBUT.Minute) * 60 +
                    (t1.Second - time_acquisition_DEBUT.Second) +
                    (t1.Millisecond - time_acquisition_DEBUT.Millisecond) / 1000.0;

                name_SAVE = name_SAVE + PID_TextBox_resulatat_double2.ToString() + ";";
                unit_SAVE = unit_SAVE + Variables_globales.unit_PID[liste_indice_global_AFFICHE[Indice_requete_OLD]] + ";";
                tram_SAVE = tram_SAVE + Variables_globales.desciption_PID_[liste_indice_global_AFFICHE[Indice_requete_OLD]] + ";";

                if (time_recording == 2)
                {
                    Value_Finalise = tt1.ToString() + ";" + name_SAVE + unit_SAVE + tram_SAVE;
                    StreamWriter YY2 = new StreamWriter(time_SAVE, true);
                    YY2.WriteLine(Value_Finalise);
                    YY2.Close();

                    tram_SAVE = string.Empty;
                    unit_SAVE = string.Empty;
                    name_SAVE = string.Empty;
                    time_recording = 0;
                }
                else
                    time_recording++;
            }

            // Marks the voltage reply as accepted.
            Valeur_lu = true;
        }
       /// <summary>
       /// Close window disassociate the gauge from this page
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        void Window_Closed(object sender, RoutedEventArgs e)
        {
            // Closes the gauge window and clears the loop flag; the worker ends after its current
            // pass, and RunWorkerCompleted then reopens the interface.
            Fenetre_Jauge.Close() ;
            Boucle_Monitor = false;
            Variables_globales.texte_bargraph(Resources_french.PLEASE_CONNECT, false);
        }
        /// <summary>
        /// fontion de mise a jour du label pressure
        /// </summary>
        /// <param name="X_temps"></param>
        /// <param name="requete_final"></param>
        void Acqui_label(uint X_temps, string requete_final)
        {
            // The parser is chosen by the data byte count of the replied slot's PID: zero means a
            // voltage text reply, and any other count means a "41 PP …" reply.
            if (Variables_globales.nombre_data[liste_indice_global_AFFICHE[Indice_requete_OLD]] == 0)
            {
                Recuperation_code_OBD(X_temps, requete_final);                
            }
            else
            {
                Recuperation_code_CAN(X_temps, requete_final);               
            }

            // Accepted replies show the raw text and decoded value; refused ones show only the raw
            // text.
            if (Valeur_lu)
            {
                Variables_globales.texte_bargraph(Resources_french.An_variable_scanned + PID_TextBox_resulatat_string + " " + PID_TextBox_resulatat_double2.ToString(), true);
            }
            else //if Not correct detection
            {
                Variables_globales.texte_bargraph(Resources_french.A_varibale_refused + PID_TextBox_resulatat_string, false);
            }

        }

        void Button_Click_Screen(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Captures the foreground window into a titled ReportItem and adds it to
                // Variables_globales.liste_enregistre; any exception leads to the failure status
                // message instead.
                ReportItem test = new ReportItem();
                test.Titre = Resources_french.Screenshot_Title;
                test.ListeDesObjets = new List<object>();
                System.Drawing.Image Snapshot = ScreenCapture.CaptureForegroundWindow();

                test.ListeDesObjets.Add(Snapshot);
                Variables_globales.liste_enregistre.ListeReportItem.Add(test);

                Variables_globales.texte_bargraph(Resources_french.Snapshot_sucessful, false);
            }
            catch
            {
                Variables_globales.texte_bargraph(Resources_french.Snapshot_exception, false);
            }
        }

        #endregion

        void Button_Click_record(object sender, RoutedEventArgs e)
        {
            // When not recording, a click asks for a file and starts recording; when recording, it
            // only stops it. The line buffers and time_recording are left as they are in both
            // cases.
            if (Enregistre==false)
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog1.Filter = Resources_french.Filtre;
                saveFileDialog1.Title = Resources_french.Save_file_status;
                saveFileDialog1.RestoreDirectory = true;
                if (saveFileDialog1.ShowDialog() == true)
                {
                    time_SAVE = saveFileDialog1.FileName;
                    // Deleting the file and then opening it in append mode leaves it empty, so
                    // lines from an earlier run are removed.
                    File.Delete(saveFileDialog1.FileName);
                    StreamWriter YY = new StreamWriter(saveFileDialog1.FileName, true);
                    YY.Close();
                    Enregistre = true;

                    recordIcon.Source = (ImageSource)this.FindResource(Resources_french.Is_record);
                    // Taken once the file exists, so the first line's time counts from here.
                    time_acquisition_DEBUT = DateTime.Now;
                }
            }
            else
            {
                Enregistre = false;
                recordIcon.Source = recordIcon.Source = (ImageSource)this.FindResource(Resources_french.NO_record);
            }
        }

        void Button_Click_pause(object sender, RoutedEventArgs e)
        {
            // Slot 1 is no longer chosen as the next slot; if indice_requete is already 1, that
            // request is still sent once.
            isFirstCycleEnabled = false;
        }
        void Button_Click_pause_2(object sender, RoutedEventArgs e)
        {
            // Slot 2 is no longer chosen as the next slot; a request already due for it is still
            // sent once.
            isSecondCycleEnabled = false;
        }
        void Button_Click_play1(object sender, RoutedEventArgs e)
        {
            // Slot 1 rejoins the rotation after slot 0's next request.
            isFirstCycleEnabled = true;
        }
        void Button_Click_play2(object sender, RoutedEventArgs e)
        {
            // Slot 2 rejoins the rotation after the next request for slot 0 or slot 1.
            isSecondCycleEnabled = true;
        }

        void ComboBox_graph_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Chart modes 1 and 2 show the second and third series, and the matching cycle box is
            // ticked if it is not ticked already. Mode 0 needs no box because slot 0 is requested
            // on every round.
            int indice=chartModeSelector.SelectedIndex;
            switch (indice)
            {
                case 1:
                    {
                        if (!firstCycleCheckBox.IsChecked.Value)
                        {
                            firstCycleCheckBox.IsChecked = true;
                        }
                        break;                      
                    }
                case 2:
                    {
                        if (!secondCycleCheckBox.IsChecked.Value)
                        {
                            secondCycleCheckBox.IsChecked = true ;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Its signature matches Acqui_label, so the worker can pass the reply time and text
        /// through Dispatcher.Invoke.
        /// </summary>
        delegate void SampleUpdateDelegate(uint X_temps, string requete_final);
    }
}
