/*
 * Reads trouble codes over whichever OBD interface is selected (a CAN adapter, a J2534 device or
 * the default port) and shows them on a WPF page with their database descriptions. Page_Loaded
 * prepares the interface and starts a BackgroundWorker. On the worker thread, execute_business
 * sends a current-state request and then a stored-code request, retrying each up to five times,
 * and parses the replies into page fields. calcul_RunWorkerCompleted then runs on the UI thread:
 * it releases the interface, looks up each code in SQLite through infos_dtc and auto_filtre, and
 * fills the list box, the report section and a closing message. Selection and detail handlers
 * redraw the description from those lookups, and two buttons send a clear command or show a code
 * drawn from the database.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Page_DTC_unconfirmed.xaml
    /// </summary>
    public sealed partial class Page_DTC_unconfirmed : Page
    {
        /// <summary>
        /// Created and started once per page load. DoWork runs execute_business on a pool thread,
        /// and RunWorkerCompleted calls calcul_RunWorkerCompleted back on the UI thread because the
        /// worker is created there in Page_Loaded.
        /// </summary>
        BackgroundWorker calcul;
        //******* variables utilisées dans les delegate ***********
        //*******************************************************************************
        bool courbe_validee = false;//affichage détaillé des descriptions
        /// <summary>
        /// True when a current-state reply was parsed; only then does calcul_RunWorkerCompleted set
        /// the count text, the MIL icon and the status label.
        /// </summary>
        bool etat_courant_valide = false;
        /// <summary>
        /// Result of the last analyse_resultat call in the stored-code loop; when no code was
        /// looked up, it chooses between the "no code" and "no response" outcomes.
        /// </summary>
        bool temp_validee = false;
        /// <summary>
        /// Stays false when an odd-length reply's leading count disagrees with the codes found,
        /// even though temp_validee is then true; it is only logged.
        /// </summary>
        bool resultat_lecture_ok = false;
        /// <summary>
        /// Reused for every image swap: each URI is loaded into a new BitmapImage that is then
        /// assigned to mainImage or leftImage.
        /// </summary>
        BitmapImage LogoCarok;
        System.Uri fileUri;
        /// <summary>
        /// Number of codes kept from the stored-code reply; compared with the current-state count
        /// to pick the closing message.
        /// </summary>
        int nbr_dtc_etat_passe;
        /// <summary>
        /// Count from the low 7 bits of the current-state byte; 0 when that read failed.
        /// </summary>
        int nbr_dtc_etat_courant;
        /// <summary>
        /// MIL flag from bit 7 of the same byte; false when the read failed.
        /// </summary>
        bool MIL_etat_courant;
        /// <summary>
        /// Code drawn at random from the database by constructeur_checked.
        /// </summary>
        string dtc_brut = string.Empty;
        /// <summary>
        /// Codes or marker strings produced by analyse_resultat. Each call assigns a new list
        /// through its out parameter, so only the last reply's list survives the loop.
        /// </summary>
        List<string> affiche_etat_pass = null;
        /// <summary>
        /// Counts failed attempts in each of the two read loops and is reset to 0 before each loop.
        /// </summary>
        int nbr_essais;

        //*******************************************************************************
        string nom_formatted_dtc = string.Empty;
        /// <summary>
        /// A new one is made on each page load, and it is added to the global report only when the
        /// user returns to the menu; the clear button and calcul_RunWorkerCompleted append lines or
        /// tables to it.
        /// </summary>
        ReportItem rapport;//variable de la class ReportItem permettant d'enregistrer les infos composants le rapport
        /// <summary>
        /// One looked-up entry per code, searched by code string in affiche_description_du_dtc.
        /// calcul_RunWorkerCompleted replaces the list, while constructeur_checked appends to it.
        /// </summary>
        List<DocumentProperties> Amelioration_affichage;//variable temporaire de lecture pour discriminer les dtc selon constructeur

        public Page_DTC_unconfirmed()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the selected adapter, empties the navigation history and the code list, starts
        /// a new report section, then launches the background read.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //****************************************************************************
            Amelioration_affichage = new List<DocumentProperties>();//variable temporaire de lecture pour discriminer les dtc selon constructeur
            //*******************************************************************************
            while (NavigationService.CanGoBack)
            {
                // Once every back entry is removed, going back cannot leave the page;
                // retour_menu_click navigates to the menu instead.
                NavigationService.RemoveBackEntry();
            }
            codeListBox.Items.Clear();
            // Writes a banner to the log, with the same line before and after the heading.
            Variables_globales.Log(Localizer.GetString(617605737), false);
            Variables_globales.Log(Localizer.GetString(617606072), false);
            Variables_globales.Log(Localizer.GetString(617605737), false);
            rapport = new ReportItem();//variable de la class ReportItem permettant d'enregistrer les infos composants le rapport
            rapport.Titre = Localizer.GetString(617606031);
            rapport.ListeDesObjets = new List<Object>();
            try
            {
                // Each adapter gets its own preparation; the default branch stops the port's
                // monitoring before the worker sends its own commands.
                switch (Variables_globales.selected_interface)
                {
                    case Variables_globales.Interface.USBCAN_2A:// lecture des DTC par USBCAN-2A
                        {
                            CanAdapter.ResetChannel(CanAdapter.DeviceType, CanAdapter.DeviceIndex, CanAdapter.ChannelIndex);
                            break;
                        }
                    case Variables_globales.Interface.GODIAG_J2534:  // lecture des DTC par GODIAG-J2534
                        {
                            // J2534 is reset, opened and reset again. calcul_RunWorkerCompleted
                            // closes it after the read.
                            Variables_globales.Reset_J2534();
                            Variables_globales.Open_Device_J2534();
                            Variables_globales.Reset_J2534();
                            break;
                        }
                    default: // lecture des DTC par ELM ou autres
                        {
                            Variables_globales.obd_port.StopMonitoring();
                            break;
                        }
                }
            }
            catch
            {
                // Any exception from preparing the adapter is only logged, and the read below
                // still starts.
                Variables_globales.Log(Localizer.GetString(617558474), false);
            }
            // The worker is started last, after the report and the adapter are ready, because
            // execute_business sends on the adapter at once and calcul_RunWorkerCompleted writes
            // into rapport.
            calcul = new BackgroundWorker();
            calcul.DoWork += new DoWorkEventHandler(execute_business);
            calcul.RunWorkerCompleted += new RunWorkerCompletedEventHandler(calcul_RunWorkerCompleted);
            calcul.RunWorkerAsync();
        }

        /// <summary>
        /// Parses the current-state reply. It turns carriage returns and prompt characters into
        /// spaces, trims, checks the length and a localized five-character header, then reads the
        /// first data byte: bit 7 is the MIL flag and the low 7 bits are the code count. Example: a
        /// data byte of 83 hex gives MIL on and 3 codes; 05 gives MIL off and 5 codes. If any check
        /// fails, both outputs are zero or false and the method returns false.
        /// </summary>
        private bool analyse_resultat_etat_courant(string resultat, out int nbr_dtc, out bool MIL_etat_courant)
        {
            resultat = resultat.Replace('\r', ' ');
            resultat = resultat.Replace('>', ' ');
            resultat = resultat.Trim();
            // nom_formatted_dtc keeps the cleaned reply so execute_business can log it after the
            // call, whether or not parsing succeeds.
            nom_formatted_dtc = resultat;
            if (resultat == string.Empty) { nbr_dtc = 0; MIL_etat_courant = false; return false; }
            int nb_octets = 4;
            // The reply must hold the 5-character header plus 4 bytes of "XX " (5 + 4 * 3 = 17
            // characters). This also covers Substring(6, 2) below, which needs at least 8.
            int taille_resultatsyntaxique = 5 + nb_octets * 3;
            if (resultat.Length < taille_resultatsyntaxique) { nbr_dtc = 0; MIL_etat_courant = false; return false; }
            string supprblancentete = resultat.Substring(0, 5);
            // Any start other than the localized header string rejects the reply.
            if (supprblancentete != Localizer.GetString(617558274))
            {
                nbr_dtc = 0; MIL_etat_courant = false; return false;
            }
            // This skips the 5-character header and the separator after it, then parses the next 2
            // characters as one hex value.
            int test = Variables_globales.HexToInt(resultat.Substring(6, 2));
            // For a byte value, masking with F0 and shifting by 7 leaves only bit 7, so the test
            // is true exactly when that bit is set.
            MIL_etat_courant = ((test & 0xF0) >> 7) == 1;
            nbr_dtc = test & 0x7F;
            return true;
        }
        /// <summary>
        /// Parses the stored-code reply into display strings. Every exit fills all three outputs,
        /// and on every false return the list holds the localized failure marker. The return value
        /// tells the retry loop whether the reply had a usable shape; resultat_lecture_ok also says
        /// whether the codes agree with a leading count.
        /// </summary>
        private bool analyse_resultat(string resultat, out bool resultat_lecture_ok, out int nbr_dtc, out List<string> affiche_dtc)
        {
            resultat_lecture_ok = false;
            nbr_dtc = 0;
            affiche_dtc = new List<string>();
            affiche_dtc.Clear();
            //*****************************************************************************************
            //***********************SELECTION DU TYPE DE RETOURNE***************************************
            //PARSING retourned value et calcul nb dtc, ok error
            resultat = resultat.Replace('\r', ' ');
            resultat = resultat.Replace('>', ' ');
            resultat = resultat.Trim();
            nom_formatted_dtc = resultat;
            // Empty replies, replies shorter than 5 characters and replies whose first two
            // characters differ from the localized header are all rejected with the failure
            // marker.
            if (resultat == string.Empty) { resultat_lecture_ok = false; nbr_dtc = 0; affiche_dtc.Add(Localizer.GetString(617558286)); return false; }//ko
            int retour_vide_nodtc = 5;
            if (resultat.Length < retour_vide_nodtc) { resultat_lecture_ok = false; nbr_dtc = 0; affiche_dtc.Add(Localizer.GetString(617558286)); return false; }//ko
            string verif_head = resultat.Substring(0, 2);
            if (verif_head != Localizer.GetString(617566606)) { resultat_lecture_ok = false; nbr_dtc = 0; affiche_dtc.Add(Localizer.GetString(617558286)); return false; }//ko
            int immm = 0; int[] Decstr = null;
            try
            {
                // The two-character header is dropped, and the rest is split on spaces with empty
                // entries removed, so runs of spaces make no tokens. Each token is parsed as hex,
                // and a parse exception rejects the whole reply.
                nom_formatted_dtc = resultat.Remove(0, 2);
                nom_formatted_dtc = nom_formatted_dtc.Trim();
                StringSplitOptions vide = StringSplitOptions.RemoveEmptyEntries;
                char separator = ' ';
                char[] separateurs = { separator };
                string[] tab = nom_formatted_dtc.Split(separateurs, vide);
                Decstr = new int[tab.Length];
                foreach (string aa in tab)
                {
                    Decstr[immm] = Variables_globales.HexToInt(aa);
                    immm++;
                }
            }
            catch { resultat_lecture_ok = false; nbr_dtc = 0; affiche_dtc.Add(Localizer.GetString(617558286)); return false; }//ko
            // IEEERemainder by 2 is 0 for an even token count. Even counts are read as plain byte
            // pairs, and odd counts as a leading count followed by pairs.
            if (System.Math.IEEERemainder(System.Convert.ToDouble(Decstr.Length), 2) == 0) //   PAIR On suppose que le premier champ est utile, les 2 autres 00
            {
                //*************une trame COMPLETE sans longueur en begin de ligne
                if (Decstr.Length < 2) { resultat_lecture_ok = false; nbr_dtc = 0; affiche_dtc.Add(Localizer.GetString(617558286)); return false; }//ko need 2 octet
                // Each pair becomes one code, and 00 00 pairs are skipped. Example: tokens 01 33
                // 00 00 give one code from 01 and 33, so nbr_dtc is 1; if every pair is 00 00, the
                // list is empty and the result is still true.
                for (int i = 0; i < Decstr.Length; i += 2)
                {
                    if (!((Decstr[i] == 0) & (Decstr[i + 1] == 0)))
                    {
                        affiche_dtc.Add(remplir_code_dtc(Decstr[i], Decstr[i + 1]));
                    }
                }
                resultat_lecture_ok = true;
                // nbr_dtc counts the codes kept, not the pairs read.
                nbr_dtc = affiche_dtc.Count;
                return true;
            }
            else//IMPAIR on verifie que le premier champ est bien la taille du buffer utile aquivalent decstr.length
            {
                //*************une trame trame avec longueur en begin de ligne (sauf le 1er nombre)
                int a = Decstr[0];
                // An odd count below 3 means only the count byte is present: 0 is a valid read
                // with no codes, and anything else is a failure.
                if (Decstr.Length < 3)
                {
                    if (a == 0)
                    {
                        resultat_lecture_ok = true;
                        nbr_dtc = 0;
                        affiche_dtc.Add(Localizer.GetString(617558374));
                        return true;
                    }
                    else
                    {
                        resultat_lecture_ok = false;
                        nbr_dtc = 0;
                        affiche_dtc.Add(Localizer.GetString(617558286));
                        return false;
                    }
                }
                // Starting at index 1 with an odd length keeps i + 1 inside the array on every
                // pass.
                for (int i = 1; i < Decstr.Length; i += 2)
                {
                    if (!((Decstr[i] == 0) & (Decstr[i + 1] == 0)))
                    {
                        affiche_dtc.Add(remplir_code_dtc(Decstr[i], Decstr[i + 1]));
                    }
                }
                // A mismatch with the announced count still returns true, so the retry loop stops,
                // but resultat_lecture_ok is false. Example: a = 3 with two non-zero pairs gives
                // nbr_dtc 2 and a false flag.
                if (affiche_dtc.Count == a)
                {
                    resultat_lecture_ok = true;
                    nbr_dtc = affiche_dtc.Count;
                    return true;
                }
                else
                {
                    resultat_lecture_ok = false;
                    nbr_dtc = affiche_dtc.Count;
                    return true;
                }
            }
        }
        /// <summary>
        /// Builds a code string from two bytes. The top two bits of the first byte select one of
        /// four localized letter strings, and then the remaining six bits and the second byte are
        /// appended in a localized number format. Example: a first byte of 43 hex has top bits 01,
        /// so the second letter string is used, followed by the value 3 and the second byte. A
        /// result equal to a localized marker is replaced by the no-code marker.
        /// </summary>
        private string remplir_code_dtc(int octet_a, int octet_b)//renvois un string avec le dtc à afficher
        {
            int mm = 0;
            string A = string.Empty;
            //****************PREMIER DIGIT********************
            mm = (octet_a & 0xC0) >> 6;
            switch (mm)
            {
                case 0:
                    A = A + Localizer.GetString(617558362);
                    break;
                case 1:
                    A = A + Localizer.GetString(617558338);
                    break;
                case 2:
                    A = A + Localizer.GetString(617558346);
                    break;
                case 3:
                    A = A + Localizer.GetString(617558706);
                    break;
            }
            //**************************2eme digit**************************
            mm = octet_a & 0x3F;
            A = A + mm.ToString(Localizer.GetString(617576892)) + octet_b.ToString(Localizer.GetString(617576892));
            if (A == Localizer.GetString(617558714)) { A = Localizer.GetString(617558374); }
            return A;
        }
        /// <summary>
        /// Decides from a code's first two characters whether infos_dtc looks it up under the
        /// selected manufacturer's name. The second character is parsed as a number: for P only 1
        /// gives true, and for B, C, U and any other letter any non-zero digit does. Example: P1234
        /// gives true, P0301 false and C1100 true. A code shorter than two characters, or a second
        /// character that is not a digit, gives false through the catch.
        /// </summary>
        private bool dtc_de_refroidissement(string code)//determine si le voyant correspondant à ce dtc doit s'eclairer
        {
            bool sortie;
            try
            {
                int distance = System.Convert.ToByte(code.Substring(1, 1));
                switch (System.Convert.ToChar(code.Substring(0, 1)))
                {
                    case 'B': { sortie = distance != 0; break; }
                    case 'C': { sortie = distance != 0; break; }
                    case 'P': { sortie = distance == 1; break; }
                    case 'U': { sortie = distance != 0; break; }
                    default: { sortie = distance != 0; break; }
                }
            }
            catch
            {
                sortie = false;
            }
            return sortie;
        }
        private DocumentProperties infos_dtc(string DTC)
        {
            DocumentProperties my_dtc = new DocumentProperties();
            // The key is 1 when dtc_de_refroidissement is true, plus 2 when no manufacturer id is
            // set. Keys 0 and 2 use the localized generic name, 1 uses the selected manufacturer's
            // name, and 3 first asks the user to pick a manufacturer. Example: P1234 with no id
            // set gives 1 + 2 = 3.
            switch (System.Convert.ToInt16(dtc_de_refroidissement(DTC)) + 2 * System.Convert.ToInt16(String.IsNullOrEmpty(Variables_globales.selected_manufacturer.id)))
            {
                case 0:
                    {
                        my_dtc = auto_filtre(Localizer.GetString(617558694), DTC);
                        break;
                    }
                case 1:
                    {
                        my_dtc = auto_filtre(Variables_globales.selected_manufacturer.name, DTC);
                        break;
                    }
                case 2:
                    {
                        my_dtc = auto_filtre(Localizer.GetString(617558694), DTC);
                        break;
                    }
                case 3:
                    {
                        // The dialog's return value is not read; the lookup uses whatever
                        // selected_manufacturer.name holds once the dialog closes. This can run
                        // once for each listed code that reaches this case.
                        Dialog_Choix_Constructeur dialog_choix = new Dialog_Choix_Constructeur();
                        bool? result = dialog_choix.ShowDialog();
                        my_dtc = auto_filtre(Variables_globales.selected_manufacturer.name, DTC);
                        break;
                    }
            }
            return my_dtc;
        }
        /// <summary>
        /// Looks one code up in the SQLite database under the given manufacturer name. The query
        /// text joins localized fragments with the name and the code, only the first row is read,
        /// and four columns named by localized strings fill the short and full title and
        /// description. When no row is found, the titles get placeholder text and the descriptions
        /// stay empty; any exception puts the same localized error text in all four fields. The
        /// method shares Variables_globales.command and reader with the rest of the program.
        /// </summary>
        private DocumentProperties auto_filtre(string constructeur, string DTC)
        {
            DocumentProperties my_dtc = new DocumentProperties();
            // The code is stored before the query, so affiche_description_du_dtc can find the
            // entry even when the lookup fails.
            my_dtc.dtc(DTC);
            try
            {
                Variables_globales.command = new SQLiteCommand();
                Variables_globales.command.CommandText = Localizer.GetString(617558545) + constructeur + Localizer.GetString(617558532) + DTC + Localizer.GetString(617558649);
                Variables_globales.command.Connection = Variables_globales.Maconnection;
                Variables_globales.reader = Variables_globales.command.ExecuteReader();
                if (Variables_globales.reader.Read())
                {
                    my_dtc.titre(Variables_globales.reader.GetString(Variables_globales.reader.GetOrdinal(Localizer.GetString(617558625))));
                    my_dtc.description(Variables_globales.reader.GetString(Variables_globales.reader.GetOrdinal(Localizer.GetString(617558616))));
                    my_dtc.titre_full(Variables_globales.reader.GetString(Variables_globales.reader.GetOrdinal(Localizer.GetString(617558604))));
                    my_dtc.description_full(Variables_globales.reader.GetString(Variables_globales.reader.GetOrdinal(Localizer.GetString(617558954))));
                }
                else
                {
                    my_dtc.titre(Localizer.GetString(617558941));
                    my_dtc.description(string.Empty);
                    my_dtc.titre_full(Localizer.GetString(617558989));
                    my_dtc.description_full(string.Empty);
                }
                Variables_globales.reader.Close();
            }
            catch
            {
                my_dtc.titre(Localizer.GetString(617558818));
                my_dtc.description(Localizer.GetString(617558818));
                my_dtc.titre_full(Localizer.GetString(617558818));
                my_dtc.description_full(Localizer.GetString(617558818));
            }
            return my_dtc;
        }
        /// <summary>
        /// Every selection change, including the SelectedIndex = 0 set after each fill of the list,
        /// redraws the description boxes.
        /// </summary>
        private void ListBox_DTC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            affiche_description_du_dtc();
        }
        /// <summary>
        /// Adds this page's report section to the global report on each click, then goes to the
        /// main menu; the next page load makes a new section.
        /// </summary>
        private void retour_menu_click(object sender, RoutedEventArgs e)//affiche le menu principal
        {
            Variables_globales.le_rapport.ListeReportItem.Add(rapport);
            MenuPrincipal retour = new MenuPrincipal();
            this.NavigationService.Navigate(retour);
        }
        /// <summary>
        /// Sends the clear command after two prompts, waits, and reads one reply that is only
        /// logged; the page is then reset to its "no code" state whatever the reply was. This runs
        /// on the UI thread, so the sleeps freeze the page: 330 ms for the CAN adapter and 660 ms
        /// for the others.
        /// </summary>
        private void effacer_to_click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(Localizer.GetString(617560495), Localizer.GetString(617560430), MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.OK)
            {
                MessageBox.Show(Localizer.GetString(617560386), Localizer.GetString(617576158), MessageBoxButton.OK, MessageBoxImage.Information);
                String resultat;
                try
                {
                    switch (Variables_globales.selected_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            {
                                CanAdapter.Transmit(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, Localizer.GetString(617560820));
                                break;
                            }
                        case Variables_globales.Interface.GODIAG_J2534:
                            {
                                Variables_globales.ComWrite_J2534(Localizer.GetString(617560820));
                                break;
                            }
                        default:
                            {
                                Variables_globales.obd_port.Send(Localizer.GetString(617560820));
                                break;
                            }
                    }
                }
                catch { }
                // Send errors are ignored, so the log entry and the wait happen even when nothing
                // was sent.
                Variables_globales.Log(Localizer.GetString(617605821), true);
                Thread.Sleep(330);
                try
                {
                    switch (Variables_globales.selected_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            {
                                CanAdapter.Receive(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, out resultat, Variables_globales.from_dec);
                                break;
                            }
                        case Variables_globales.Interface.GODIAG_J2534:
                            {
                                Thread.Sleep(330);
                                resultat = Variables_globales.ComRead_J2534().answer;

                                break;
                            }
                        default:
                            {
                                Thread.Sleep(330);
                                resultat = Variables_globales.ComRead().answer;
                                break;
                            }
                    }
                }
                catch { resultat = Localizer.GetString(617559952); }
                // After a failed read, resultat holds a localized error text, and it is logged
                // like a normal reply.
                Variables_globales.Log(Localizer.GetString(617560609) + resultat, true);
                statusTextBox.Text = Localizer.GetString(617567952);
                this.codeListBox.Items.Clear();
                // Both images are set to their "valid" pictures without checking the reply.
                fileUri = new Uri(Localizer.GetString(617555070));
                LogoCarok = new BitmapImage(fileUri);
                mainImage.Source = LogoCarok;//affiche image VALIDE
                fileUri = new Uri(Localizer.GetString(617560600));
                LogoCarok = new BitmapImage(fileUri);
                leftImage.Source = LogoCarok;
                statusLabel.Content = Localizer.GetString(617560686);
                // The list is reset to the placeholder marker. Selecting it makes
                // affiche_description_du_dtc show the placeholder texts, which are also set
                // directly just below.
                this.codeListBox.Items.Add(Localizer.GetString(617558714));//ajoute 1 element à la listbox
                this.codeListBox.SelectedIndex = 0;//selectionner le dtc par défaut
                //*************************************************
                primaryTextBox.Text = Localizer.GetString(617558672);
                secondaryTextBox.Text = Localizer.GetString(617558758);
                MessageBox.Show(Localizer.GetString(617560660), Localizer.GetString(617555875), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                //***************** génération message dans le résultat *********************
                rapport.ListeDesObjets.Add(Localizer.GetString(617560655));
            }
        }
        /// <summary>
        /// The detail checkbox sets courbe_validee, which makes affiche_description_du_dtc show the
        /// full title and description instead of the short ones.
        /// </summary>
        private void detail_checked(object sender, RoutedEventArgs e)
        {
            courbe_validee = true;
            affiche_description_du_dtc();
        }
        /// <summary>
        /// Unchecking goes back to the short texts for the current selection.
        /// </summary>
        private void detail_unchecked(object sender, RoutedEventArgs e)
        {
            courbe_validee = false;
            affiche_description_du_dtc();
        }
        /// <summary>
        /// Shows a code drawn at random from the database as though it had been read, with its
        /// lookup, the MIL icon and its status text; the adapter is not used.
        /// </summary>
        private void constructeur_checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(Localizer.GetString(617559380), Localizer.GetString(617555875), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Random aleat = new Random();
            //***********************recherche aléatoire dtc dans base********************************
            Variables_globales.command = new SQLiteCommand();
            Variables_globales.command.CommandText = Localizer.GetString(617559802);
            Variables_globales.command.Connection = Variables_globales.Maconnection;
            // n = 1 + floor(count × NextDouble()), which falls in 1..count. For example, with count
            // 1000 and a draw of 0.4567, 456.7 gives 457. Convert.ToInt16 throws OverflowException
            // once the product exceeds 32767.
            int n = System.Convert.ToInt16(1 + Math.Floor(System.Convert.ToInt32(Variables_globales.command.ExecuteScalar()) * aleat.NextDouble()));
            // A second query fetches row n, and one column named by a localized string gives the
            // code.
            Variables_globales.command = new SQLiteCommand();
            Variables_globales.command.CommandText = Localizer.GetString(617559774) + n.ToString() + Localizer.GetString(617558649);
            Variables_globales.command.Connection = Variables_globales.Maconnection;
            Variables_globales.reader = Variables_globales.command.ExecuteReader();
            Variables_globales.reader.Read();
            dtc_brut = Variables_globales.reader.GetString(Variables_globales.reader.GetOrdinal(Localizer.GetString(617559591)));
            Variables_globales.reader.Close();
            statusTextBox.Text = Localizer.GetString(617559597);
            fileUri = new Uri(Localizer.GetString(617555070));
            LogoCarok = new BitmapImage(fileUri);
            mainImage.Source = LogoCarok;
            fileUri = new Uri(Localizer.GetString(617559573));
            LogoCarok = new BitmapImage(fileUri);
            leftImage.Source = LogoCarok;
            statusLabel.Content = Localizer.GetString(617559652);
            // LogoCarok now holds the second image loaded above, so mainImage ends up showing the
            // same picture as leftImage.
            mainImage.Source = LogoCarok;
            // The lookup is appended without clearing, so repeated checks add entries; FindIndex
            // in affiche_description_du_dtc returns the first entry with a matching code.
            Amelioration_affichage.Add(infos_dtc(dtc_brut));
            codeListBox.Items.Clear();
            codeListBox.Items.Add(dtc_brut);//ajoute 1 element à la listbox
            codeListBox.SelectedIndex = 0;//selectionner le dtc par défaut
            affiche_description_du_dtc();
        }
        /// <summary>
        /// Runs on the worker thread and does two reads in order. First the current-state request
        /// is retried until analyse_resultat_etat_courant accepts a reply or five attempts have
        /// failed; then the stored-code request runs with the same limit. Results go into page
        /// fields that calcul_RunWorkerCompleted reads after the worker ends. Label updates go
        /// through Dispatcher.Invoke, which blocks until the UI thread has set the text.
        /// </summary>
        private void execute_business(object sender, DoWorkEventArgs e)
        {
            LabelUpdateHandler monDelegate = new LabelUpdateHandler(AfficheTexte_label);
            this.Dispatcher.Invoke(monDelegate, new Object[] { progressLabel, Localizer.GetString(617559635) });//Dispatcher.Invoke permet de sélectionner le controle à afficher et la variable à modifier, necessaire pour appeler aux fonctions AfficheTexte
            // An empty list is in place before the first parse; after that, each analyse_resultat
            // call replaces it.
            affiche_etat_pass = new List<string>(); affiche_etat_pass.Clear();
            //*****************************************LECTURE ETAT COURANT*************************************************************
            nbr_essais = 0;
            string commande, reponse;
            // The do-while sends at least once. nbr_essais counts only failed parses, so it stays
            // at 0 when the first reply is valid.
            do
            {
                 //****************************************Lecture etat courant***********************************************************
                commande = Localizer.GetString(617559986);
                try
                {
                    switch (Variables_globales.selected_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            {
                                CanAdapter.Transmit(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, commande);
                                break;
                            }
                        case Variables_globales.Interface.GODIAG_J2534:
                            {
                                Variables_globales.ComWrite_J2534(commande);
                                break;
                            }
                        default:
                            {
                                Variables_globales.obd_port.Send(commande);
                                break;
                            }
                    }
                }
                catch { }
                Variables_globales.Log(Localizer.GetString(617559998) + commande, true);
                // Every adapter waits 330 ms between sending and reading in this loop.
                Thread.Sleep(330);
                try
                {
                    switch (Variables_globales.selected_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            {
                                CanAdapter.Receive(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, out reponse, Variables_globales.from_dec);
                                break;
                            }
                        case Variables_globales.Interface.GODIAG_J2534:
                            {
                                reponse = Variables_globales.ComRead_J2534().answer;
                                break;
                            }
                        default:
                            {
                                reponse = Variables_globales.ComRead().answer;
                                break;
                            }
                    }
                }
                catch { reponse = Localizer.GetString(617559952); }
                //***************ANALYSE resultat ETAT COURANT********************
                etat_courant_valide = analyse_resultat_etat_courant(reponse, out nbr_dtc_etat_courant, out MIL_etat_courant);
                // nom_formatted_dtc now holds the cleaned reply from this attempt, so both the
                // success log and the failure log show what was received.
                if (etat_courant_valide)
                {
                    Variables_globales.Log(Localizer.GetString(617563412) + nom_formatted_dtc, true);
                    Variables_globales.Log(Localizer.GetString(617560050) + nbr_dtc_etat_courant.ToString(), true);
                    Variables_globales.Log(Localizer.GetString(617560020) + MIL_etat_courant.ToString(), true);
                    break;
                }
                else
                {
                    nbr_essais++;
                    Variables_globales.Log(Localizer.GetString(617559870) + nom_formatted_dtc, true);
                }
            } while (nbr_essais < 5);
            this.Dispatcher.Invoke(monDelegate, new Object[] { progressLabel, Localizer.GetString(617559828) });
            //**********************FIN lecture DTC online***********************************

            //****************lecture DTC offline stored **********************/
            nbr_essais = 0;
            // With protocol numbers 6 or 8, the default adapter logs a line and shows a user
            // message from the worker thread before the stored-code read; the other two adapters
            // only log.
            switch (Variables_globales.selected_interface)
            {
                case Variables_globales.Interface.USBCAN_2A:// lecture des DTC par USBCAN-2A
                    {
                        Variables_globales.Log(Localizer.GetString(617559883), false);
                        break;
                    }
                case Variables_globales.Interface.GODIAG_J2534:  // lecture des DTC par GODIAG-J2534
                    {
                        Variables_globales.Log(Localizer.GetString(617559931), false);
                        break;
                    }
                default://Lecture des DTC par autres
                    {
                        if (Variables_globales.protocol_number == 06 | Variables_globales.protocol_number == 08)
                        {
                            Variables_globales.Log(Localizer.GetString(617560222), false);
                            Variables_globales.ShowUserMessage();
                        }
                        break;
                    }
            }
            // Unlike the first loop, this while(true) ends either on the first accepted reply or
            // on the fifth failure.
            while (true)
            {
                commande = Localizer.GetString(617566599);
                try
                {
                    switch (Variables_globales.selected_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            {
                                CanAdapter.Transmit(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, commande);
                                break;
                            }
                        case Variables_globales.Interface.GODIAG_J2534:
                            {
                                Variables_globales.ComWrite_J2534(commande);
                                break;
                            }
                        default:
                            {
                                Variables_globales.obd_port.Send(commande);
                                break;
                            }
                    }
                }
                catch { }
                Variables_globales.Log(Localizer.GetString(617559998) + commande, true);
                // The CAN adapter reads right after sending. The others wait 330 ms here, and
                // another 350 ms below for protocols 6 and 8.
                if (Variables_globales.selected_interface != Variables_globales.Interface.USBCAN_2A) { Thread.Sleep(330); }//entre les deux trames recv_dtc
                try
                {
                    if (Variables_globales.protocol_number == 06 | Variables_globales.protocol_number == 08)//certain modeles changent de protocoles
                    {
                        switch (Variables_globales.selected_interface)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                {
                                    CanAdapter.Receive(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, out reponse, Variables_globales.from_dec);
                                    break;
                                }
                            case Variables_globales.Interface.GODIAG_J2534:
                                {
                                    Thread.Sleep(350);
                                    reponse = Variables_globales.ComRead_J2534().answer;
                                    break;
                                }
                            default:
                                {
                                    Thread.Sleep(350);
                                    ResponseLine dd;
                                    Variables_globales.obd_port.Receive(out dd, 1000, Variables_globales.selected_interface);
                                    reponse = dd.answer;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        switch (Variables_globales.selected_interface)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                {
                                    CanAdapter.Receive(CanAdapter.DeviceType, CanAdapter.DeviceIndex, (uint)CanAdapter.ChannelIndex, out reponse, Variables_globales.from_dec);
                                    break;
                                }
                            case Variables_globales.Interface.GODIAG_J2534:
                                {
                                    reponse = Variables_globales.ComRead_J2534().answer;
                                    break;
                                }
                            default:
                                {
                                    ResponseLine dd;
                                    Variables_globales.obd_port.Receive(out dd, 1000, Variables_globales.selected_interface);
                                    reponse = dd.answer;
                                    break;
                                }
                        }
                    }
                    Variables_globales.Log(Localizer.GetString(617560258) + reponse, true);
                }
                catch { reponse = Localizer.GetString(617560125); Variables_globales.Log(reponse, false); }

                //*****************************ANALYSE resultat DTC*****************************************
                temp_validee = analyse_resultat(reponse, out resultat_lecture_ok, out nbr_dtc_etat_passe, out affiche_etat_pass);
                // Because analyse_resultat returns true on a count mismatch, such a reply also
                // ends the loop; resultat_lecture_ok is logged either way.
                if (temp_validee)
                {
                    Variables_globales.Log(Localizer.GetString(617563412) + nom_formatted_dtc, true);
                    Variables_globales.Log(Localizer.GetString(617560073) + resultat_lecture_ok.ToString(), false);
                    Variables_globales.Log(Localizer.GetString(617560169) + nbr_dtc_etat_passe.ToString(), false);
                    break;
                }//DTC retournée correspond à un format valide
                else//DTC retournée ne correspond pas à un format valide
                {
                    nbr_essais++;
                    Variables_globales.Log(Localizer.GetString(617564978) + nom_formatted_dtc, true);
                    Variables_globales.Log(Localizer.GetString(617560073) + resultat_lecture_ok.ToString(), false);
                    Variables_globales.Log(Localizer.GetString(617560169) + nbr_dtc_etat_passe.ToString(), false);
                    // After five failures, temp_validee stays false and affiche_etat_pass holds
                    // the failure marker from the last attempt.
                    if (nbr_essais >= 5) { break; }
                }
            }
            this.Dispatcher.Invoke(monDelegate, new Object[] { progressLabel, Localizer.GetString(617560137) });
            //************************ Fermeture du protocole de connexion, reset au mode GENERIC OBD2**************************
            if (Variables_globales.protocol_number == 06 | Variables_globales.protocol_number == 08)
            {
                // For protocols 6 and 8, only the default adapter gets a closing command, which is
                // sent and logged, followed by one reply that is read and discarded; the CAN and
                // J2534 branches do nothing.
                switch (Variables_globales.selected_interface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        {
                            break;
                        }
                    case Variables_globales.Interface.GODIAG_J2534:
                        {
                            break;
                        }
                    default:
                        {
                            Variables_globales.obd_port.Send(Localizer.GetString(617560482));
                            Variables_globales.Log(Localizer.GetString(617560482), true);
                            Variables_globales.ComRead();
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread after execute_business ends and turns the shared fields into the
        /// display. It releases the adapter, looks up every real code, sets the MIL icon, fills the
        /// list box and the report section, then picks a closing message.
        /// </summary>
        private void calcul_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Variables_globales.Log(Localizer.GetString(617606107), false); 
            // This closes what Page_Loaded opened: it resets the CAN channel, and for J2534 it
            // closes the device between two resets. Nothing is restarted here for the default
            // adapter.
            switch (Variables_globales.selected_interface)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    { 
                        CanAdapter.ResetChannel(CanAdapter.DeviceType, CanAdapter.DeviceIndex, CanAdapter.ChannelIndex);
                        break; }
                case Variables_globales.Interface.GODIAG_J2534:
                    {
                        Variables_globales.Reset_J2534();
                        Variables_globales.Close_Device_J2534();
                        Variables_globales.Reset_J2534();
                        break; }
            }

            // The read and back buttons are enabled here, once the adapter has been released.
            readButton.IsEnabled = true;
            backButton.IsEnabled = true;
            // Rebuilt from scratch, so any earlier entries, such as those from
            // constructeur_checked, are dropped.
            Amelioration_affichage = new List<DocumentProperties>();//variable temporaire de lecture pour discriminer les dtc selon constructeur
            foreach (string aa in affiche_etat_pass)
            {
                // Entries that contain this localized string, and the parser's failure and
                // no-code markers, get no database lookup.
                if (!(aa.Contains(Localizer.GetString(617561025))) && aa != Localizer.GetString(617558286) && aa != Localizer.GetString(617558374))
                {
                    // Lookups run in list order, so Amelioration_affichage keeps the order of the
                    // reply.
                    Amelioration_affichage.Add(infos_dtc(aa));
                }
            }
            //********************* Afiche dans la listbox  et la partie basse**********************************
            if (etat_courant_valide)
            {
                // The count shown is the current-state count, not the number of stored codes
                // listed below. When the current-state read failed, the text and images keep their
                // previous content.
                statusTextBox.Text = nbr_dtc_etat_courant.ToString();
                if (MIL_etat_courant)
                {//affiche check_engine
                    // A set MIL shows the same image and status text that constructeur_checked
                    // uses.
                    fileUri = new Uri(Localizer.GetString(617559573));
                    LogoCarok = new BitmapImage(fileUri);
                    leftImage.Source = LogoCarok;
                    statusLabel.Content = Localizer.GetString(617559652);
                }
                else
                { //NON affiche Valides
                    // Otherwise the page gets the same "valid" image and status text as after
                    // clearing codes.
                    fileUri = new Uri(Localizer.GetString(617560600));
                    LogoCarok = new BitmapImage(fileUri);
                    leftImage.Source = LogoCarok;
                    statusLabel.Content = Localizer.GetString(617560686);
                }
            }
            // numero numbers the log lines only; the report table numbers its rows from i + 1.
            int numero = 1;
            // This branch needs at least one looked-up code. A valid read without codes goes to
            // the "no code" branch, and a failed read to the last branch.
            if (Amelioration_affichage.Count > 0)
            {
                // The report gets a line with the looked-up count, followed by the table.
                rapport.ListeDesObjets.Add(Localizer.GetString(617561036) + Amelioration_affichage.Count.ToString() + Localizer.GetString(617560852));
                // Row 0 is the header row, so the table has one more row than there are looked-up
                // codes; relative widths 1, 2 and 3 split the number, code and title columns.
                ReportElement[,] lignes = new ReportElement[Amelioration_affichage.Count + 1, 3];//ajout des en-tetes en gras underline du tableau pour rapport
                //****************lignes********************
                for (int i = 0; i < 3; i++)
                {
                    lignes[0, i] = new ReportElement();
                    lignes[0, i].Content = string.Empty;
                    lignes[0, i].FontStyle = ReportElement.ReportFontStyle.BoldUnderline;
                    lignes[0, i].Alignement = ReportElement.ReportAlignment.cellule_align_left;
                }
                lignes[0, 0].Content = Localizer.GetString(617560956);//NUMERO
                lignes[0, 0].Relative_width = 1;
                lignes[0, 1].Content = Localizer.GetString(617560939);// DTC
                lignes[0, 1].Relative_width = 2;
                lignes[0, 2].Content = Localizer.GetString(617560926);//titre
                lignes[0, 2].Relative_width = 3;
                for (int i = 0; i < Amelioration_affichage.Count; i++)
                {
                    //******ligne 
                    lignes[i + 1, 0] = new ReportElement();//ajout de la ligne pour rapport
                    lignes[i + 1, 0].Content = Convert.ToString(i + 1);
                    lignes[i + 1, 0].Alignement = ReportElement.ReportAlignment.cellule_align_left;
                    //******ligne
                    lignes[i + 1, 1] = new ReportElement();//ajout de la ligne pour rapport
                    lignes[i + 1, 1].Content = Amelioration_affichage[i].dtc();
                    lignes[i + 1, 1].Alignement = ReportElement.ReportAlignment.cellule_align_left;
                    //******ligne 
                    lignes[i + 1, 2] = new ReportElement();//ajout de la ligne pour rapport
                    lignes[i + 1, 2].Content = Amelioration_affichage[i].titre();
                    lignes[i + 1, 2].Alignement = ReportElement.ReportAlignment.cellule_align_left;
                }
                rapport.ListeDesObjets.Add(lignes);
                // The list box receives every entry of affiche_etat_pass, including any that were
                // not looked up, while the report table holds only looked-up codes; selecting an
                // entry that was not looked up shows the not-found text.
                foreach (string aa in affiche_etat_pass)
                {
                    this.codeListBox.Items.Add(aa);
                    Variables_globales.Log(Localizer.GetString(617560908) + numero.ToString() + Localizer.GetString(617571137) + aa, false);
                    numero++;
                }
            }
            else if (temp_validee)
            {
                // Reached when the stored-code reply was accepted but no code was looked up, for
                // example a reply of only 00 00 pairs or a lone 00 count.
                Variables_globales.Log(Localizer.GetString(617558374), false);
                this.codeListBox.Items.Add(Localizer.GetString(617558374));
                rapport.ListeDesObjets.Add(Localizer.GetString(617561255));// aucun DTC
            }
            else
            {
                // Reached when all five stored-code attempts failed.
                Variables_globales.Log(Localizer.GetString(617561318), false);
                this.codeListBox.Items.Add(Localizer.GetString(617561318));
                rapport.ListeDesObjets.Add(Localizer.GetString(617561309)); //ECU noresponse
            }
            // Selecting the first entry raises ListBox_DTC_SelectionChanged, which fills the
            // description boxes.
            this.codeListBox.SelectedIndex = 0;//selectionner le dtc par défaut
            //***********************affiche image MIL*******************************************************
            int type_de_msg_pop_up = (4 * System.Convert.ToInt16(!(MIL_etat_courant))) + (2 * System.Convert.ToInt16((nbr_dtc_etat_courant > 0))) + System.Convert.ToInt16((nbr_dtc_etat_passe != nbr_dtc_etat_courant));
            // The key packs three terms that are each 0 or 1: 4 when the MIL is off, 2 when the
            // current count is above zero, and 1 when the stored and current counts differ, so it
            // runs from 0 to 7. Example: MIL on with 2 current and 2 stored codes gives 0 + 2 + 0
            // = 2, which only logs and swaps the main image. MIL off with 0 current and 1 stored
            // gives 4 + 0 + 1 = 5, which shows a dialog. A failed current-state read counts as MIL
            // off with 0 codes.
            switch (type_de_msg_pop_up)
            {
                case 0:
                    {
                        MessageBox.Show(Localizer.GetString(617561135), Localizer.GetString(617561504), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617561483), false);
                        break;
                    }
                case 1:
                    {
                        MessageBox.Show(Localizer.GetString(617561346), Localizer.GetString(617561757), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617561824), false);
                        break;
                    }
                case 2:
                    {
                        Variables_globales.Log(Localizer.GetString(617561697), false);
                        fileUri = new Uri(Localizer.GetString(617555070));
                        LogoCarok = new BitmapImage(fileUri);
                        mainImage.Source = LogoCarok;
                        break;
                    }
                case 3:
                    {
                        MessageBox.Show(Localizer.GetString(617562044), Localizer.GetString(617561913), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617561884), false);
                        break;
                    }
                case 4:
                    {
                        Variables_globales.Log(Localizer.GetString(617545887), false);
                        fileUri = new Uri(Localizer.GetString(617555070));
                        LogoCarok = new BitmapImage(fileUri);
                        mainImage.Source = LogoCarok;
                        break;
                    }
                case 5:
                    {
                        MessageBox.Show(Localizer.GetString(617545944), Localizer.GetString(617545804), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617546135), false);
                        break;
                    }
                case 6:
                    {
                        MessageBox.Show(Localizer.GetString(617545992), Localizer.GetString(617546392), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617546467), false);
                        break;
                    }
                case 7:
                    {
                        MessageBox.Show(Localizer.GetString(617546353), Localizer.GetString(617546392), MessageBoxButton.OK, MessageBoxImage.Information);
                        Variables_globales.Log(Localizer.GetString(617546693), false);
                        break;
                    }
                default:
                    {
                        Variables_globales.Log(Localizer.GetString(617546910), false);
                        break;
                    }
            }
        }
        /// <summary>
        /// Fills the two description boxes for the selected list entry. Marker entries get fixed
        /// texts; other entries are matched by exact code string against Amelioration_affichage,
        /// and courbe_validee picks the short or the full title and description.
        /// </summary>
        private void affiche_description_du_dtc()
        {
            // Clearing the list while an item is selected raises SelectionChanged with
            // SelectedIndex at -1.
            if (codeListBox.SelectedIndex == -1) { return; }//pbm de selection NONE apres clique raz
            string selectedValue = codeListBox.SelectedItem.ToString();
            if (selectedValue == string.Empty || selectedValue == Localizer.GetString(617558374) || selectedValue == Localizer.GetString(617558714))
            {//attente initialisation ou aucun dtc
                primaryTextBox.Text = Localizer.GetString(617558672); secondaryTextBox.Text = Localizer.GetString(617558758);
                return;
            }
            if (selectedValue == Localizer.GetString(617558286))//probleme de format pour interpreter le message de retour
            {
                primaryTextBox.Text = Localizer.GetString(617558722); secondaryTextBox.Text = Localizer.GetString(617558722);
                return;
            }
            // FindIndex returns the first entry whose code matches, or -1, which leads to the
            // not-found text.
            int intem = Amelioration_affichage.FindIndex(x => x.dtc().Equals(selectedValue));
            if (intem < 0) { primaryTextBox.Text = Localizer.GetString(617558585); secondaryTextBox.Text = Localizer.GetString(617558585); return; }
            if (!courbe_validee)
            {
                primaryTextBox.Text = Amelioration_affichage[intem].titre();
                secondaryTextBox.Text = Amelioration_affichage[intem].description();
            }
            else
            {
                primaryTextBox.Text = Amelioration_affichage[intem].titre_full();
                secondaryTextBox.Text = Amelioration_affichage[intem].description_full();
            }
        }
        /// <summary>
        /// Called through Dispatcher.Invoke so the label is set on the UI thread; the as cast
        /// yields null for any control that is not a Label.
        /// </summary>
        private void AfficheTexte_label(Control LeControl, string Lechaine)//ok elle envoit au thread fonctionnel
        {
            (LeControl as Label).Content = Lechaine;
        }
        /// <summary>
        /// Has the same signature as AfficheTexte_label, so the worker can pass that method and its
        /// arguments to Dispatcher.Invoke.
        /// </summary>
        private delegate void LabelUpdateHandler(Control Leconttrol, string Lechaine);
    }
}
