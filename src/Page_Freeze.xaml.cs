/*
 * Reads a vehicle freeze frame and shows, records and saves the decoded values. On load the page
 * builds a hosted Windows Forms grid and a parallel KK list, one row per PID in
 * Variables_globales.ListeECU, then starts a BackgroundWorker. The worker sends a freeze-frame
 * selection request, decoded by Analyse_reception and Analyse_frame, then requests each PID and
 * converts its bytes with Reception_Freeze, pushing results to the grid through the dispatcher.
 * The shared Colonne, Succes, Valeur and intData fields link the worker loop to the parsers. On
 * completion a report table is built from KK and the buttons are re-enabled for saving or
 * continuing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using WindowsFormsDataGridView;
using System.Drawing;
using System.ComponentModel;


namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Page_Freeze.xaml
    /// </summary>
    public sealed partial class Page_Freeze : Page
    {
        /// <summary>
        /// Grid hosted in a WindowsFormsHost; its rows follow the order of ListeECU and KK, and
        /// column 2 holds the value.
        /// </summary>
        UserControlDataGridView Tableau;
        /// <summary>
        /// A new worker is created by Monitoring on each acquisition run.
        /// </summary>
        BackgroundWorker workerMonitoring;
        /// <summary>
        /// Output of Reception_Freeze for the row in Colonne; the worker writes its ToString text
        /// into the grid and into KK.
        /// </summary>
        double Valeur;
        /// <summary>
        /// Shared by both phases of the worker: first it holds the selection result, then each PID
        /// parse overwrites it.
        /// </summary>
        bool Succes;
        /// <summary>
        /// Byte buffer filled by the parsers; it is allocated once in the constructor and reused,
        /// so a ListeNbr_Octet value must not exceed its eight entries.
        /// </summary>
        int[] intData;
        /// <summary>
        /// Row index shared between the worker's PID loop and Reception_Freeze, which looks up
        /// ListeECU and ListeNbr_Octet with it; it must hold the current row before each parse.
        /// After a run it is left at ListeECU.Length.
        /// </summary>
        int Colonne;
        /// <summary>
        /// Last response text kept by the parsers; the retry message in the worker appends it.
        /// </summary>
        string Reception;
        /// <summary>
        /// Text decoded by Analyse_reception, shown in outputBox and copied into the report item.
        /// </summary>
        string TextValeur;
        /// <summary>
        /// Filled during a run and handed to the current report by the Suivant button; each reload
        /// appends another line and another table to this same item.
        /// </summary>
        ReportItem FreezeRi;
        /// <summary>
        /// One ParameterRow per grid row; the report table and the saved text file are built from
        /// these, not from the grid.
        /// </summary>
        List<ParameterRow> KK;
        /// <summary>
        /// Signature of Delegue_ExecutionSansRetour, used to marshal UI updates from the worker
        /// thread onto the dispatcher.
        /// </summary>
        private delegate void UpdateStatusHandler(Control obj, bool valid, string valeur, int Col);
        public Page_Freeze()
        {
            InitializeComponent();
            intData = new int[8];
        }
        private void Initialisation(object sender, RoutedEventArgs e)
        {
            KK = new List<ParameterRow>();
            // Removes every journal entry so the navigation back stack holds no earlier page.
            while (NavigationService.CanGoBack == true)
            {
                NavigationService.RemoveBackEntry();
            }
            Variables_globales.PauseProtocole("[>]0100AT", false);
            Variables_globales.PauseProtocole("[>]0200AT", false);
            Variables_globales.PauseProtocole("[>]0100AT", false);           
            // Fresh report item per load; the worker adds the freeze line and the completed
            // handler adds the table.
            FreezeRi = new ReportItem();
            FreezeRi.Titre = "Freeze";
            FreezeRi.ListeDesObjets = new List<object>();

            WindowsFormsHost Host = new WindowsFormsHost();
            string[] Colonnes = new string[] { "Code", "Libellé", "Valeur", "Unité" };
            // Column widths in percent, summing to 100, in the order of Colonnes.
            int[] Percentage = new int[] { 10, 50, 20, 20 };
            Tableau = new UserControlDataGridView(Colonnes, Percentage);
            Tableau.Location = new System.Drawing.Point(10, 10);
            // Convert.ToInt16 rounds the layout size to the nearest integer; the 20 pixels removed
            // match the 10-pixel offset on each side.
            Tableau.Width = Convert.ToInt16(layoutGrid.ActualWidth) - 20; ;
            Tableau.Height = Convert.ToInt16(layoutGrid.ActualHeight) - 20;
            Tableau.ResizeColum();
            // The grid row and the KK entry come from the same index, so ListeLib and ListeUnit
            // must have at least as many entries as ListeECU.
            for (int i = 0; i < Variables_globales.ListeECU.Length; i++)
            {
                ParameterRow k=new ParameterRow();
                string[] ligne = new string[4];
                ligne[0] = Variables_globales.ListeECU[i];
                k.Setcode(Variables_globales.ListeECU[i]);
                ligne[1] = Variables_globales.ListeLib[i];
                k.Setlib(Variables_globales.ListeLib[i]);
                ligne[2] = "En Attente...";
                k.Setvalue("En Attente...");
                ligne[3] = Variables_globales.ListeUnit[i]; ;
                k.Setunit(Variables_globales.ListeUnit[i]);
                KK.Add(k);
                Tableau.AddRow(ligne);
            }

            Host.Child = Tableau;
            layoutGrid.Children.Add(Host);
            // The first acquisition starts only after the grid and KK exist, since the worker
            // writes into both.
            Monitoring();
        }
        private void Button_Click_Suivant(object sender, RoutedEventArgs e)
        {
            // Hands the filled report item to the current report before going to the main menu.
            Variables_globales.RapportEnCours.ListeReportItem.Add(FreezeRi);
            MenuPrincipal enregistre = new MenuPrincipal();
            NavigationService.Navigate(enregistre);
        }
        private void Button_Click_Rechargement(object sender, RoutedEventArgs e)
        {
            // Resets only the on-screen value column; KK keeps its earlier values until the worker
            // overwrites each row.
            for (int i = 0; i < Variables_globales.ListeECU.Length; i++)
                Tableau.UpdateCell(i, 2, "En Attente...");
            Monitoring();
        }

        private void Monitoring()
        {
            // The three buttons stay disabled while the worker writes to KK, FreezeRi and the
            // shared fields, so no second worker can start and no save can read half-updated rows;
            // the completed handler re-enables them.
            backButton.IsEnabled = false;
            saveButton.IsEnabled = false;
            rescanButton.IsEnabled = false;

            // Puts the active interface in its starting state before any request: OBD_init for the
            // USB-CAN adapter, an init, send, init sequence for J2534, and CloseDevice for any
            // other device. The same switch runs again between the worker's two phases and when it
            // completes.
            switch (Variables_globales.ActiveInterface)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.OBD_init(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.OBD_initj2534();
                    Variables_globales.OBD_sendj2534_msg_and_print();
                    Variables_globales.OBD_initj2534();
                    break;
                default:
                    Variables_globales.ActiveDevice.CloseDevice();
                    break;
            }

            // DoWork runs on a pool thread; RunWorkerCompleted is raised back on the UI thread
            // because the worker is started from it.
            workerMonitoring = new BackgroundWorker();
            workerMonitoring.DoWork += Background_Worker_DoWork;
            workerMonitoring.RunWorkerCompleted += Background_Worker_RunWorkerCompleted;
            workerMonitoring.RunWorkerAsync();
        }
        /// <summary>
        /// Procedure d'acquisition des infos freeze 
        /// </summary>
        private void Background_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker must not touch WPF controls directly, so every status or grid update goes
            // through Dispatcher.Invoke with this delegate, which blocks until the UI thread has
            // applied it.
            UpdateStatusHandler del = new UpdateStatusHandler(Delegue_ExecutionSansRetour);
            // With valid set to false only the status label changes, so the Colonne argument has
            // no effect here.
            this.Dispatcher.Invoke(del, new Object[] { statusLabel, false, "Lecture Condition Freeze (<OBD>0102PPPPPC)" + Colonne.ToString(), Colonne });
            Variables_globales.PauseProtocole("[>]0200AT", false);

            // With no PIDs the worker stops before sending anything; the completed handler still
            // runs and builds a report table with only its header row.
            if (Variables_globales.ListeECU.Length == 0)
            {
                Variables_globales.PauseProtocole("[<]ParamError: Liste vide",false);
                return;
            }
            string Data;
            // j counts failed attempts; the loop sends at most three requests and leaves on the
            // first success.
            int j = 0;
            this.Dispatcher.Invoke(del, new Object[] { statusLabel, false, "Sélection Freeze Frame", Colonne });
            do
            {
                string ValeurOBD2 = "[>]0200TX02,";

                switch (Variables_globales.ActiveInterface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        CanAdapter.USB_CAN_Write_OBD2(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, ValeurOBD2);
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        Variables_globales.OBD_sendj2534_msg_and_print(ValeurOBD2);
                        break;
                    default:
                        Variables_globales.ActiveDevice.SendFrame(ValeurOBD2);
                        break;
                }
                Variables_globales.PauseProtocole("[<]" + ValeurOBD2, false);

                // Any exception from a read becomes the text CAN_read_error; Analyse_reception
                // then sees the prefix CAN_re instead of 4102FF, returns false, and another
                // attempt follows.
                try
                {
                    switch (Variables_globales.ActiveInterface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.USB_CAN_Read_OBD2(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out Data, Variables_globales.TimeOut);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Data = Variables_globales.OBD_receivej2534_msg_and_print().Data;
                            break;
                        default:
                            Data = Variables_globales.RecevoirDonnees().Data;
                            break;
                    }
                }
                catch
                {
                    Data = "CAN_read_error";
                }
    
                Variables_globales.PauseProtocole("[<]" + Data, false);
                // Analyse_reception also returns true for the Pas en freeze results, so that case
                // ends the retries as well.
                Succes=Analyse_reception(Data, out TextValeur);
                Variables_globales.PauseProtocole("[Succes]" + TextValeur, false);
                if (Succes == true)
                {
                    Variables_globales.PauseProtocole("Succès Freeze: " + TextValeur, true);
                    break;
                }
                else
                {
                    j++;
                    Variables_globales.PauseProtocole("On retente la requête" + Reception, true);
                }
            }
            while (j < 3);

            // Col -1 sends the text to outputBox instead of a grid row; after three failures it is
            // the error text of the third attempt.
            this.Dispatcher.Invoke(del, new Object[] { statusLabel, true, TextValeur, -1 });
            
            // Succes still holds the outcome of the last selection attempt here; the PID loop
            // below overwrites it.
            if (Succes == true)
                FreezeRi.ListeDesObjets.Add("Freeze: " + TextValeur);
            else
                FreezeRi.ListeDesObjets.Add("Erreur de lecture");

            // Resets the interface after the selection phase and before the per-PID reads.
            switch (Variables_globales.ActiveInterface)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.OBD_init(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.OBD_initj2534();
                    Variables_globales.OBD_sendj2534_msg_and_print();
                    Variables_globales.OBD_initj2534();
                    break;
                default:
                    Variables_globales.ActiveDevice.CloseDevice();
                    break;
            }
            

            // The loop variable is the shared Colonne field, so Reception_Freeze reads the PID and
            // byte count of this same row.
            for (Colonne = 0; Colonne < Variables_globales.ListeECU.Length; Colonne++)
            {
                this.Dispatcher.Invoke(del, new Object[] { statusLabel, false, "Lecture Mode 02: " + Colonne.ToString(), Colonne });
                // One request per PID, built from a fixed prefix and the PID text from ListeECU.
                string Etat = "[>]0200PD" + Variables_globales.ListeECU[Colonne];

                switch (Variables_globales.ActiveInterface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        CanAdapter.USB_CAN_Write_OBD2(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, Etat);
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        Variables_globales.OBD_sendj2534_msg_and_print(Etat);
                        break;
                    default:
                        Variables_globales.ActiveDevice.SendFrame(Etat);
                        break;
                }
                Variables_globales.PauseProtocole("[<]" + Etat, true);

                try
                {
                    switch (Variables_globales.ActiveInterface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.USB_CAN_Read_OBD2(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal, out Data, Variables_globales.TimeOut);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Data = Variables_globales.OBD_receivej2534_msg_and_print().Data;
                            break;
                        default:
                            Data = Variables_globales.RecevoirDonnees().Data;
                            break;
                    }
                }
                catch
                {
                    Data = "CAN_read_error";
                }

                // An empty, short or mismatched reply gives false and the row shows Plus de Code;
                // CAN_read_error, for example, is 14 characters, passes the length check and fails
                // the 4102 prefix test.
                Succes=Reception_Freeze(Data,out Valeur);
                if (Succes == true)
                {
                    this.Dispatcher.Invoke(del, new Object[] { statusLabel, true, Valeur.ToString(), Colonne });
                    // KK is written from the worker thread; it is read only by the completed
                    // handler and by Save, which stays disabled until the run ends.
                    KK[Colonne].Setvalue(Valeur.ToString());
                }
                else
                {
                    this.Dispatcher.Invoke(del, new Object[] { statusLabel, true, "Plus de Code", Colonne });
                    KK[Colonne].Setvalue("Plus de Code");
                }
            }


        }
        /// <summary>
        /// Runs on the UI thread, so controls are set directly without the dispatcher.
        /// </summary>
        void Background_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Variables_globales.PauseProtocole("Fin des requêtes freeze", false);

            // Leaves the interface reset after the last request.
            switch (Variables_globales.ActiveInterface)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.OBD_init(CanAdapter.typePeripherique, CanAdapter.indexPeripherique, CanAdapter.canal);
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.OBD_initj2534();
                    Variables_globales.OBD_sendj2534_msg_and_print();
                    Variables_globales.OBD_initj2534();
                    break;
                default:
                    Variables_globales.ActiveDevice.CloseDevice();
                    break;
            }

            // One header row plus one row per PID, four columns matching the grid.
            ReportElement[,] tableau = new ReportElement[Variables_globales.ListeECU.Length + 1, 4];
            // Header cells are created first with empty content so each gets the italic centred
            // style before its text and width are set.
            for (int j = 0; j < 4; j++)
            {
                tableau[0, j] = new ReportElement();
                tableau[0, j].Content = "";
                tableau[0, j].FontStyle = ReportElement.ReportFontStyle.Italic;
                tableau[0, j].Alignement = ReportElement.ReportAlignment.Centre;
            }
            tableau[0, 0].Content = "Code";
            // Relative widths 1, 2, 1, 1 make the label column twice as wide as each other column
            // in the report.
            tableau[0, 0].Relative_width = 1;
            tableau[0, 1].Content = "Libellé";
            tableau[0, 1].Relative_width = 2;
            tableau[0, 2].Content = "Valeur";
            tableau[0, 2].Relative_width = 1;
            tableau[0, 3].Content = "Unité";
            tableau[0, 3].Relative_width = 1;

            // Rows are read from KK, so they carry the values the worker stored, including Plus de
            // Code for failed PIDs.
            for (int i = 0; i < Variables_globales.ListeECU.Length; i++)
            {
                tableau[i + 1, 0] = new ReportElement();
                tableau[i + 1, 0].Content = KK[i].Getcode();
                tableau[i + 1, 0].Alignement = ReportElement.ReportAlignment.Centre;

                tableau[i + 1, 1] = new ReportElement();
                tableau[i + 1, 1].Content = KK[i].Getlib();
                tableau[i + 1, 1].Alignement = ReportElement.ReportAlignment.Centre;

                tableau[i + 1, 2] = new ReportElement();
                tableau[i + 1, 2].Content = KK[i].Getvalue();
                tableau[i + 1, 2].Alignement = ReportElement.ReportAlignment.Centre;

                tableau[i + 1, 3] = new ReportElement();
                tableau[i + 1, 3].Content = KK[i].Getunit();
                tableau[i + 1, 3].Alignement = ReportElement.ReportAlignment.Centre;
            }

            // Each completed run appends its table to the same item, after the freeze line the
            // worker added.
            FreezeRi.ListeDesObjets.Add(tableau);
            statusLabel.Content = "Acquisition du freeze terminé";
            rescanButton.IsEnabled = true;
            saveButton.IsEnabled = true;
            backButton.IsEnabled = true;
        }
        /// <summary>
        /// Fonctions d'identification des paramètres OBD
        /// </summary>
        private bool Reception_Freeze(string Mot, out double Resultat)
        {
            // Converts one PID reply into a physical value for the row in Colonne; an empty, short
            // or mismatched reply, or one missing data bytes, returns false with NaN.
            Variables_globales.PauseProtocole("[<]" + Mot, true);
            Resultat = double.NaN;
            // Trim removes only surrounding whitespace; the spaces between bytes stay and the
            // offsets below rely on them.
            Mot = Mot.Trim();

            Reception = Mot;
            if (Mot == string.Empty)
            {
                Variables_globales.PauseProtocole("[Erreur]Chaine Freeze vide", false);
                Resultat = double.NaN;
                return false;
            }
            // Eight characters is the six-character prefix plus at least one two-digit byte.
            if (Mot.Length < 8)
            {
                Variables_globales.PauseProtocole("[Erreur]Format non valide", false);
                Resultat = double.NaN;
                return false;
            }

            // The prefix is 4102 followed by the PID text; with a two-character PID such as 0C the
            // reply must start with 41020C.
            string SousCh = Mot.Substring(0, 6);
            string Ver = Variables_globales.ListeECU[Colonne];
            string Data4 = "4102" + Ver;

            if (SousCh != Data4)
            {
                Resultat = double.NaN;
                Variables_globales.PauseProtocole("[Erreur]Pas PID OBD de freeze", false);
                return false;
            }
            // What remains is the data as space-separated hex pairs, for example "1A F8".
            Mot = Mot.Substring(6, Mot.Length - 6).Trim();

            int Nbab = Variables_globales.ListeNbr_Octet[Colonne];

            // Nbab pairs with single spaces between them take 3*(Nbab-1)+2 characters: 2 for one
            // byte, 5 for two.
            if (Mot.Length < 3 * (Nbab - 1) + 2)
            {
                Variables_globales.PauseProtocole("[Erreur]Pas PID OBD de freeze", false);
                Resultat = double.NaN;
                return false;
            }
            // A reply with room for one more byte than expected is read from the second pair
            // onward, skipping a leading byte: for Nbab 2, "00 1A F8" has 8 characters, at least
            // 3*2+2, so the pairs at offsets 3 and 6 are used.
            if (Mot.Length >= 3 * Nbab + 2)
            {
                Variables_globales.PauseProtocole("[Info]Suppression espace", false);
                for (int i =0; i < Nbab; i++)
                    intData[i]=Variables_globales.ConvHexInt(Mot.Substring((3 * (i+1)), 2));
            }
            else
            {
                // Otherwise pairs are read every three characters from offset 0. Only the first
                // Nbab entries are refreshed, so formulas using intData[1] need a byte count of at
                // least 2 for that PID.
                for (int i = 0; i < Nbab; i ++)
                    intData[i] = Variables_globales.ConvHexInt(Mot.Substring((3*i), 2));
            }
           
            // Every divisor is a double, so the fraction is kept. For example, with 0x04 and byte
            // 0x80, 128*100/255.0 gives 50.2.
            switch (Variables_globales.ConvHexInt(Variables_globales.ListeECU[Colonne]))
            {
                case 0x04:
                    Resultat = intData[0]*100 / 255.0;
                    break;
                case 0x05:
                    // Offset of 40: byte 0x7B is 123 and gives 83.
                    Resultat = intData[0] - 40;
                    break;
                case 0x06:
                    // Signed percentage centred on 128. Byte 0x00 gives -100, and byte 0xFF gives
                    // 12700/128.0 = 99.2.
                    Resultat = ((intData[0] - 128) * 100 / 128.0);
                    break;
                case 0x07:
                    Resultat = ((intData[0] - 128) * 100 / 128.0);
                    break;
                case 0x08:
                    Resultat = ((intData[0] - 128) * 100 / 128.0);
                    break;
                case 0x09:
                    Resultat = ((intData[0] - 128) * 100 / 128.0);
                    break;
                case 0x0a:
                    // Byte 0x64 is 100 and gives 300.
                    Resultat = intData[0] * 3;
                    break;
                case 0x0b:
                    Resultat = intData[0];
                    break;
                case 0x0c:
                    // Two bytes as a 16-bit value divided by 4.0: 1A F8 is 6904 and gives 1726.
                    Resultat = (intData[0] * 256 + intData[1]) / 4.0;
                    break;
                case 0x0d:
                    Resultat = intData[0];
                    break;
                case 0x0e:
                    // 0x80 / 2 - 64 gives 0, and 0x81 gives 0.5.
                    Resultat = ((intData[0] / 2.0) - 64);
                    break;
                case 0x0f:
                    Resultat = (intData[0] - 40);
                    break;
                case 0x10:
                    // 01 2C is 300 and gives 3.0.
                    Resultat = (intData[0]*256+intData[1])/100.0;
                    break;
                case 0x11:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x14:
                    // Steps of 0.005 per count: byte 0xC8 is 200 and gives 1.0.
                    Resultat = (intData[0] *0.005);
                    break;
                case 0x15:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x16:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x17:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x18:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x19:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x1a:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x1b:
                    Resultat = (intData[0] * 0.005);
                    break;
                case 0x1f:
                    // Raw 16-bit value with no scaling: 01 00 gives 256.
                    Resultat = intData[0] * 256 + intData[1]; ;
                    break;
                case 0x21:
                    Resultat = (intData[0]*256+intData[1]);
                    break;
                case 0x22:
                    // 01 00 is 256 and gives 20.224.
                    Resultat = (intData[0] * 256 + intData[1]) *0.079;
                    break;
                case 0x23:
                    // 00 0A is 10 and gives 100.
                    Resultat = (intData[0] * 256 + intData[1]) *10;
                    break;
                case 0x24:
                    // 0.0000305 per count: 80 00 is 32768 and gives about 0.9994.
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x25:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x26:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x27:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x28:
                    Resultat = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x29:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x2a:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x2b:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x2c:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x2d:
                    // Byte 0x80 is 128, and 128 * 0.78125 is 100, giving 0.
                    Resultat = ((intData[0] * 0.78125) - 100);
                    break;
                case 0x2e:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x2f:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x31:
                    Resultat = intData[0] * 256 + intData[1];
                    break;
                case 0x32:
                    // Dividing by 4.0 keeps the fraction before the 8.192 offset: 00 04 gives 1 +
                    // 8.192 = 9.192.
                    Resultat = (intData[0] * 256 + intData[1])/4.0 + 8.192;
                    break;
                case 0x33:
                    Resultat = intData[0];
                    break;
                case 0x34:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x35:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x36:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x37:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x38:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x39:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x3a:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x3b:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x3c:
                    // 10 00 is 4096, and 409.6 - 40 gives 369.6.
                    Resultat = ((intData[0] * 256 + intData[1])/10.0) - 40;
                    break;
                case 0x3d:
                    Resultat = ((intData[0] * 256 + intData[1])/10.0) - 40;
                    break;
                case 0x3e:
                    Resultat = ((intData[0] * 256 + intData[1])/10.0) - 40;
                    break;
                case 0x3f:
                    Resultat = ((intData[0] * 256 + intData[1])/10.0) - 40;
                    break;
                case 0x42:
                    // For example, bytes 30 39 give 12345 and display as 12.345.
                    Resultat = ((intData[0] * 256 + intData[1]) / 1000.0);
                    break;
                case 0x43:
                    // A 16-bit value taken as a percentage of 255, so it can exceed 100: 01 00
                    // gives about 100.39.
                    Resultat = (intData[0] * 256+intData[1])*100/255.0;
                    break;
                case 0x44:
                    Resultat = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x45:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x46:
                    Resultat = (intData[0]-40);
                    break;
                case 0x47:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x48:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x49:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x4a:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x4b:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x4c:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                case 0x4d:
                    Resultat = intData[0] * 256 + intData[1];
                    break;
                case 0x50:
                    Resultat = intData[0] * 100 / 255.0;
                    break;
                default:
                    // A PID without a case reports 0 and the method still returns true, so the
                    // grid shows 0 rather than Plus de Code.
                    Resultat = 0;
                    break;
            }
            return true;
        }
        private void Reception_Freeze(string Mot)
        {
            // Reports through the Succes and Valeur fields instead of a return value and out
            // parameter.
            Variables_globales.PauseProtocole("[<]" + Mot, true);

            Reception = Mot;

            if (Mot == string.Empty)
            {
                Succes = false;
                Valeur = 0;
                return;
            }

            int Nbab = Variables_globales.ListeNbr_Octet[Colonne];

            // Length check of five prefix characters plus three per byte: for Nbab 2 the reply
            // needs at least 11 characters.
            int Taille = 5 + 3 * Nbab;
            if (Mot.Length < Taille)
            {
                Succes = false;
                Valeur = 0;
                return;
            }

            string SousCh = Mot.Substring(0, 5);
            string Data4 = "4102" + Variables_globales.ListeECU[Colonne];

            if (SousCh != Data4)
            {
                Succes = false;
                Valeur = 0;
                Variables_globales.PauseProtocole("[Erreur]Ce n'est pas en rapport avec la requête current lecture", false);
                return;
            }

            // Data pairs are read from offset 6 onward in steps of three characters.
            string MotMid = Mot.Substring(6, Mot.Length - 6);

            for (int i = 0; i < Nbab; i++)
            {
                intData[i] = Variables_globales.ConvHexInt(MotMid.Substring((3*i), 2));
            }

            int Rep= Variables_globales.ConvHexInt(Variables_globales.ListeECU[Colonne]);
            switch (Rep)
            {
                case 0x04:
                    // Both operands are int, so the division truncates before the value reaches
                    // the double field: byte 0x80 gives 12800/255 = 50, where the other overload
                    // gives 50.2.
                    Valeur = intData[0]*100 / 255;
                    break;
                case 0x05:
                    Valeur = intData[0] - 40;
                    break;
                case 0x06:
                    Valeur = ((intData[0] - 128) * 100 / 128);
                    break;
                case 0x07:
                    Valeur = ((intData[0] - 128) * 100 / 128);
                    break;
                case 0x08:
                    Valeur = ((intData[0] - 128) * 100 / 128);
                    break;
                case 0x09:
                    Valeur = ((intData[0] - 128) * 100 / 128);
                    break;
                case 0x0a:
                    Valeur = intData[0] * 3;
                    break;
                case 0x0b:
                    Valeur = intData[0];
                    break;
                case 0x0c:
                    // Integer division: 1A F9 is 6905 and gives 1726, not 1726.25.
                    Valeur = (intData[0] * 256 + intData[1]) / 4;
                    break;
                case 0x0d:
                    Valeur = intData[0];
                    break;
                case 0x0e:
                    // 0x81 / 2 truncates to 64, so the result is 0 instead of 0.5.
                    Valeur = ((intData[0] / 2) - 64);
                    break;
                case 0x0f:
                    Valeur = (intData[0] - 40);
                    break;
                case 0x10:
                    Valeur = (256 * intData[0] + intData[1]) / 100;
                    break;
                case 0x11:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x14:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x15:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x16:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x17:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x18:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x19:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x1a:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x1b:
                    Valeur = intData[0] * 0.005;
                    break;
                case 0x1f:
                    Valeur = intData[0] * 256 + intData[1];
                    break;
                case 0x21:
                    Valeur = intData[0] * 256 + intData[1];
                    break;
                case 0x22:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.079;
                    break;
                case 0x23:
                    Valeur = (intData[0] * 256 + intData[1]) * 10;
                    break;
                case 0x24:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x25:
                    Valeur = (intData[0] * 256 + intData[1])  * 0.0000305;
                    break;
                case 0x26:
                    Valeur = (intData[0] * 256 + intData[1])  * 0.0000305;
                    break;
                case 0x27:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x28:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x29:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x2a:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x2b:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x2c:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x2d:
                    Valeur = ((intData[0] * 0.78125) - 100);
                    break;
                case 0x2e:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x2f:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x31:
                    Valeur = intData[0] * 256 + intData[1];
                    break;
                case 0x32:
                    // The division by 4 is integer and 8.192 is then added as a double: 00 05
                    // gives 1 + 8.192 = 9.192.
                    Valeur = (intData[0] * 256 + intData[1])/4+8.192;
                    break;
                case 0x33:
                    Valeur = intData[0];
                    break;
                case 0x34:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x35:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x36:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x37:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x38:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x39:
                    Valeur = (intData[0] * 256 + intData[1])* 0.0000305;
                    break;
                case 0x3a:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x3b:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x3c:
                    Valeur = ((intData[0] * 256+intData[1])/10) - 40;
                    break;
                case 0x3d:
                    Valeur = ((intData[0] * 256 + intData[1]) / 10) - 40;
                    break;
                case 0x3e:
                    Valeur = (intData[0] * 256 + intData[1]) / 10 - 40;
                    break;
                case 0x3f:
                    Valeur = ((intData[0] * 256 + intData[1]) / 10) - 40;
                    break;
                case 0x42:
                    Valeur = ((intData[0] * 256 + intData[1])/1000);
                    break;
                case 0x43:
                    Valeur = (intData[0] * 256 + intData[1]) * 100 / 255;
                    break;
                case 0x44:
                    Valeur = (intData[0] * 256 + intData[1]) * 0.0000305;
                    break;
                case 0x45:
                    Valeur= intData[0] * 100 / 255;
                    break;
                case 0x46:
                    Valeur = intData[0] - 40;
                    break;
                case 0x47:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x48:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x49:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x4a:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x4b:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x4c:
                    Valeur = intData[0] * 100 / 255;
                    break;
                case 0x4d:
                    Valeur = intData[0] * 256 + intData[1];
                    break;
                case 0x50:
                    Valeur = intData[0] * 100 / 255;
                    break;
                default:
                    // A PID without a case gives 0 and still counts as success.
                    Valeur = 0;
                    break;
            }
            Variables_globales.PauseProtocole("[OK]",false);
            Succes = true;
        }
        private void Delegue_ExecutionSansRetour(Control obj, bool valid, string valeur, int Col)
        {
            // Every call in this page passes statusLabel, so the cast yields that label.
            Label obj1 = obj as Label;
            // False only replaces the status text; true prefixes the value and also writes it to
            // column 2 of row Col when Col is 0 or more, or to outputBox when Col is -1.
            if (valid == false)
                obj1.Content = valeur;
            else
            {
                obj1.Content = "Valeur freeze lue:" + valeur;
                if (Col >= 0) Tableau.UpdateCell(Col, 2, valeur);
                else outputBox.Text = valeur;
            }
        }
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text et données (*.txt)|*.txt";
            saveFileDialog.Title = "Entrer le nom de votre rapport";
            saveFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool; only an explicit true goes on to write.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The writer opens in append mode, so the file is deleted first; otherwise a
                // chosen existing file would keep its old content ahead of the new report.
                System.IO.File.Delete(saveFileDialog.FileName);
                System.IO.StreamWriter Ligne = new System.IO.StreamWriter(saveFileDialog.FileName, true);
                Ligne.WriteLine("_____________________________________________________________________________");
                Ligne.WriteLine("*************************** Rapport de Freeze Frame *************************");
                Ligne.WriteLine("_____________________________________________________________________________");
                Ligne.WriteLine("_____________________________________________________________________________");
                // DateTime.ToString with no format uses the current culture's general date and
                // time pattern.
                DateTime dt = DateTime.Now;
                Ligne.WriteLine(dt.ToString());
                // Rows come from KK; the save button is disabled during a run, so it cannot be
                // pressed while those values are being replaced.
                for (int i = 0; i < Variables_globales.ListeECU.Length; i++)
                {
                    string ligne = string.Empty;
                    // Character 9 is a tab; every field, the last included, is followed by one, as
                    // in "0C<tab>label<tab>1726<tab>unit<tab>".
                    char tab = Convert.ToChar(9);
                    foreach (string mot in new string[] { KK[i].Getcode(), KK[i].Getlib(), KK[i].Getvalue(), KK[i].Getunit() })
                    {
                        ligne += mot + tab;
                    }
                    Ligne.WriteLine(ligne);
                }
                // Close flushes the buffered lines to the file.
                Ligne.Close();
            }
        }

        private void OnChange(object sender, SizeChangedEventArgs e)
        {
            // The empty catch covers SizeChanged firing before Initialisation has created Tableau
            // and Convert.ToInt16 throwing OverflowException above 32767; either way the grid
            // keeps its size.
            try
            {
                Tableau.Width = Convert.ToInt16(layoutGrid.ActualWidth) - 20; ;
                Tableau.Height = Convert.ToInt16(layoutGrid.ActualHeight) - 20;
                Tableau.ResizeColum();
            }
            catch { }
        }
        private bool Analyse_reception(string Mot, out string Resultat)
        {
            Resultat = string.Empty;
            // Carriage returns and '>' become spaces so Trim and the later split on spaces remove
            // them.
            Mot = Mot.Replace('\r', ' ');
            Mot = Mot.Replace('>', ' ');
            Mot = Mot.Trim();

            Reception = Mot;
            if (Mot == string.Empty)
            {
                Resultat = "Frame vide";
                return false;
            }

            int[] Entire;
            // Eleven characters is the six-character 4102FF prefix plus room for the byte text.
            int Taille = 11;
            if (Mot.Length < Taille)
            {
                Resultat = "Format non valide";
                return false;
            }
            // Only replies that start with exactly 4102FF are accepted.
            string ss = Mot.Substring(0, 6);
            string Data4 = "4102FF";
            if (ss != Data4)
            {
                Resultat = "Format non valide";
                return false;
            }

            
            // Any exception while converting a token is reported as a format error instead of
            // reaching the worker.
            try
            {
                Reception = Mot.Remove(0, 6);
                Reception = Reception.Trim();
                char c=' ';
                // RemoveEmptyEntries lets runs of spaces separate bytes without creating empty
                // tokens.
                string[] ss2=Reception.Split(new char[] { c }, StringSplitOptions.RemoveEmptyEntries);
                int k = 0;
                Entire = new int[ss2.Length];
                foreach (string mot in ss2)
                {
                    Entire[k]=Variables_globales.ConvHexInt(mot);
                    k++;
                }
            }
            catch
            { 
                Resultat = "Format non valide";
                return false;
            }

            // IEEERemainder by 2 is 0 for an even count and ±1 for an odd one. An even count is
            // read as the two status bytes from the start; an odd count as a leading byte followed
            // by them, so "4102FF 00 41 05" decodes 0x41 and 0x05.
            if(Math.IEEERemainder(Convert.ToDouble(Entire.Length),2)==0)
                {
                    if (Entire.Length < 2)
                    {
                        Resultat = "Problème d'octet";
                        return false;
                    }
                    Resultat= Analyse_frame(Entire[0],Entire[1]);
                }
            else
               {
                   // With only the leading byte present, a value of 0 means no stored freeze frame
                   // and counts as success.
                   int Problem=Entire[0];
                   if (Entire.Length < 3)
                   {
                       if (Problem == 0)
                       {
                           Resultat = "Pas en freeze";
                           return true;
                       }
                       else
                       {
                           Resultat = "Problème d'octet";
                           return false;
                       }

                   }
                   Resultat = Analyse_frame(Entire[1], Entire[2]);

               }
            // Both branches that reach here succeed whatever Analyse_frame returns, including Pas
            // en freeze.
            return true;
        }
        private string Analyse_frame(int high, int low)
        {
            // Builds a six-character code: the two top bits of high as binary digits, then the low
            // six bits of high and all of low as two hex digits each.
            int B1 = 0;
            string Resultat=string.Empty;

            // Masking with 0xC0 and shifting by 6 leaves 0 to 3; high 0xC3 gives 3, written as
            // "11".
            B1 = (int)(high & 0xC0)>>6;
            switch (B1)
            {
                case 0: 
                    Resultat += "00"; 
                    break;
                case 1: 
                    Resultat += "01";
                    break;
                case 2: 
                    Resultat  += "10";
                    break;
                case 3:
                    Resultat += "11"; 
                    break;
            }

            // 0x3F keeps the six low bits: high 0xC3 gives 0x03, so with low 0x00 the code is
            // "110300".
            B1 = high & (int)0x3F;
            // "X2" writes two digits each. For example, high 0x41 and low 0x05 give "01" + "01" +
            // "05" = "010105".
            Resultat += B1.ToString("X2");
            Resultat += low.ToString("X2");
            // All-zero input gives "000000", which is reported as no freeze frame.
            if (Resultat == "000000") 
                Resultat = "Pas en freeze";
            return Resultat;
        }
    }
}
