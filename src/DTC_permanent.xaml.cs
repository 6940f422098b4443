/*
 * Reads an OBD-II vehicle's MIL status and stored trouble codes through one of three adapter
 * paths, looks each code up in an SQLite label table, and shows the results on a WPF page while
 * building a report item. On load the page resets the selected adapter and starts a
 * BackgroundWorker. Its DoWork sends the 0101 and 03 requests, up to five tries each, and parses
 * the replies through the two VerifMessage overloads into shared fields. RunWorkerCompleted then
 * runs on the UI thread: it turns the parsed code strings into DocumentProperties through
 * TrouverEtAfficherLibelle2 and FormerLibelleDTC, fills the list box and report table, and picks a
 * summary message. Selection changes and the two permanent handlers call PermanentDTC, which shows
 * the basic or permanent texts of the matching entry; effacer_Click sends 04 and resets the
 * display, and Demo_Checked loads one random code from a demo table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Data.SQLite;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour DTC_permanent.xaml
    /// </summary>
    public partial class DTC_permanent : Page
    {
        /// <summary>
        /// Created on each page load in LoadPage; its DoWork runs the adapter exchange off the UI
        /// thread, and its completion handler applies the results on the UI thread.
        /// </summary>
        BackgroundWorker bwLoadSettings;
        /// <summary>
        /// Set in DoWork from the first VerifMessage overload. It is true once a reply starting
        /// with 41 01 has been parsed, and in that case NbError and LampMIL hold that reply's
        /// values.
        /// </summary>
        bool m_IsError;
        /// <summary>
        /// Result of the mode 03 parse in DoWork; RunWorkerCompleted uses it to tell a valid reply
        /// without codes apart from a reply that never parsed.
        /// </summary>
        bool m_IsValid;
        /// <summary>
        /// Chooses which pair of texts PermanentDTC and AfficherLibelle show: false gives the basic
        /// state and description, true gives the permanent ones.
        /// </summary>
        bool IsPermanent;
        /// <summary>
        /// Scratch holder reused each time an image source is swapped; it only carries the new
        /// bitmap to the Source assignment that follows.
        /// </summary>
        BitmapImage Bmp;
        Uri Src;
        /// <summary>
        /// Number of codes kept from the mode 03 reply (ListeDTC.Count), compared with NbError when
        /// RunWorkerCompleted picks its summary.
        /// </summary>
        int NbDTC2;
        /// <summary>
        /// MIL state decoded from bit 7 of the 0101 status byte; it stays false when no 0101 reply
        /// parsed.
        /// </summary>
        bool LampMIL;
        /// <summary>
        /// True when the mode 03 parse found the announced count and the listed codes consistent,
        /// or found no codes; in this page it is only traced.
        /// </summary>
        bool bDTCPresent;
        /// <summary>
        /// Code count decoded from the low seven bits of the 0101 status byte; it stays 0 when no
        /// 0101 reply parsed.
        /// </summary>
        int NbError;
        /// <summary>
        /// Last trimmed reply, written by both VerifMessage overloads and read back by DoWork for
        /// trace output. The mode 03 overload overwrites it with the part after 43.
        /// </summary>
        string sErrorStr;
        /// <summary>
        /// Code drawn from the demo table in Demo_Checked.
        /// </summary>
        string sLaunch;
        /// <summary>
        /// Running number printed beside each list entry in the trace; it is reset to 1 before each
        /// fill.
        /// </summary>
        int JV_error;
        /// <summary>
        /// Text entries from the mode 03 parse: decoded codes, or a marker string on failure or
        /// when there are no codes. Each retry in DoWork replaces the list, and RunWorkerCompleted
        /// reads it after DoWork has ended.
        /// </summary>
        List<string> ListeDescriptionDiag;
        /// <summary>
        /// Report entry built while the page runs; it reaches the global report only in
        /// buttonadd_Click.
        /// </summary>
        ReportItem AjoutRapport;
        /// <summary>
        /// Looked-up labels, one per real code, searched by PermanentDTC. RunWorkerCompleted
        /// rebuilds the list and Demo_Checked appends to it.
        /// </summary>
        List<DocumentProperties> ListeDictionnaireDiag;

        public DTC_permanent()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The back stack is emptied first so the navigation journal cannot return to earlier
        /// pages. The list and report item are then reset, the adapter is reset for the chosen
        /// interface, and the worker starts last, so its first request goes to a freshly reset
        /// adapter.
        /// </summary>
        void LoadPage(object sender, RoutedEventArgs e)
        {
            ListeDictionnaireDiag = new List<DocumentProperties>();
            while (this.NavigationService.CanGoBack == true)
            {
                this.NavigationService.RemoveBackEntry();
            }
            dtcListBox.Items.Clear();
            Variables_globales.AfficheMsgTrace("\n\r***** DIAG SCAN *****\n\r", false);
            Variables_globales.AfficheMsgTrace("Chargement de la page DTC permanent.\n\r", false);
            Variables_globales.AfficheMsgTrace("\n\r***** DIAG SCAN *****\n\r", false);
            AjoutRapport = new ReportItem();
            AjoutRapport.Titre = "Lecture des DTC et DTC permanents";
            AjoutRapport.ListeDesObjets = new List<object>();
            try
            {
                // USBCAN resets its chip; J2534 stops, initialises and stops again; any other
                // interface goes through UsbErrorCANbccDeinit. An exception from any branch is
                // traced and loading continues.
                switch (Variables_globales.InterfaceUtilise)
                {
                    case Variables_globales.Interface.USBCAN_2A: // USB interface
                        CanAdapter.CANbcc_ResetChip(CanAdapter.CANDevice, CanAdapter.CANIndex, CanAdapter.CANChannel);
                        break;
                    case Variables_globales.Interface.GODIAG_J2534: // USB interface J2534
                        Variables_globales.J2534_CANbcc_StopChip();
                        Variables_globales.J2534_CANbcc_Init();
                        Variables_globales.J2534_CANbcc_StopChip();
                        break;
                    default:
                        Variables_globales.PtrCommunicationPC.UsbErrorCANbccDeinit();
                        break;
                }
            }
            catch
            {
                Variables_globales.AfficheMsgTrace("Erreur lors de la transmission de l'instruction ATD\n\r", false);
            }
            // A new worker is created on each load, and both handlers are attached before
            // RunWorkerAsync starts it.
            bwLoadSettings = new BackgroundWorker();
            bwLoadSettings.DoWork += new DoWorkEventHandler(bwLoadSettings_DoWork);
            bwLoadSettings.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwLoadSettings_RunWorkerCompleted);
            bwLoadSettings.RunWorkerAsync();
        }
        /// <summary>
        /// Parses the reply to the 0101 request. The cleaned text must be at least 17 characters
        /// long and start with 41 01. The third byte is then read: bit 7 gives the lamp and bits
        /// 0–6 give the code count. Example: 41 01 83 07 65 04 has byte 0x83, so the lamp is on and
        /// there are three codes. Any failed check returns false, with 0 and false in the outputs.
        /// </summary>
        bool VerifMessage(string message, out int nb_DTC, out bool LampONn_OFF)
        {
            // Carriage returns and '>' characters become spaces, so Trim and the fixed offsets
            // below see a single line of hex bytes.
            message = message.Replace('\r', ' ');
            message = message.Replace('>', ' ');
            message = message.Trim();
            sErrorStr = message;
            if (message == string.Empty)
            {
                nb_DTC = 0;
                LampONn_OFF = false;
                return false;
            }
            else
            {
                int NB_CAR_EFFECTIFS_PAR_DTC = 4;
                // 5 + 3 × 4 = 17 characters. Shorter replies are rejected before any substring is
                // taken, so Substring(6, 2) below cannot run past the end.
                int NB_CAR_MAX_MESSAGE = 5 + (3 * NB_CAR_EFFECTIFS_PAR_DTC);
                if (message.Length < NB_CAR_MAX_MESSAGE)
                {
                    nb_DTC = 0;
                    LampONn_OFF = false;
                    return false;
                }
                else
                {
                    string test_str = message.Substring(0, 5);
                    if (test_str != "41 01")
                    {
                        nb_DTC = 0;
                        LampONn_OFF = false;
                        return false;
                    }
                    else
                    {
                        // Characters 6–7 are the byte after '41 01 '; the space at index 5 is
                        // skipped.
                        int byte_value = Variables_globales.ConvertHexStringToInt(message.Substring(6, 2));
                        // Masking with 0xF0 and shifting by 7 keeps only bit 7: 0x83 gives 1, 0x7F
                        // gives 0.
                        LampONn_OFF = ((byte_value & 0xF0) >> 7) == 1;
                        nb_DTC = byte_value & 0x7F;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the reply to the 03 request into display strings. After the same cleanup the text
        /// must start with 43, and the remaining hex tokens are read as bytes. An even byte count
        /// is read as bare code pairs; an odd count as a leading code count followed by pairs. 00
        /// 00 pairs are skipped and the other pairs become codes through Interpretation. Each path
        /// that returns false leaves one 'Réponse invalide' entry in ListeDTC.
        /// </summary>
        bool VerifMessage(string message, out bool DTCpresent, out int nb_DTC, out List<string> ListeDTC)
        {
            DTCpresent = false;
            nb_DTC = 0;
            ListeDTC = new List<string>();
            ListeDTC.Clear();
            message = message.Replace('\r', ' ');
            message = message.Replace('>', ' ');
            message = message.Trim();
            sErrorStr = message;
            if (message == string.Empty)
            {
                DTCpresent = false;
                nb_DTC = 0;
                ListeDTC.Add("\n\rRéponse invalide\n\r");
                return false;
            }
            else
            {
                int NB_CAR_MIN = 5; // 7E8 03 43 04 11 11 11 (correspond pour 1 DTC : à un min chaine à 4 digit + 1 car pour numéro 2eme DTC + (2 car pour compteur + 1 car pour contenu du DTC)
                // Five characters is 43 plus one byte, the shortest form that can reach the split
                // below, for example 43 00.
                if (message.Length < NB_CAR_MIN)
                {
                    DTCpresent = false;
                    nb_DTC = 0;
                    ListeDTC.Add("\n\rRéponse invalide\n\r");
                    return false;
                }
                else
                {
                    string test_str = message.Substring(0, 2);
                    if (test_str != "43")
                    {
                        DTCpresent = false;
                        nb_DTC = 0;
                        ListeDTC.Add("\n\rRéponse invalide\n\r");
                        return false;
                    }
                    else
                    {
                        int[] value_buffer_elm;
                        // convert string byte value to int buffer 
                        try
                        {
                            // Dropping the 43 leaves only the data bytes. An exception from the
                            // hex conversion in the loop is caught below and ends as an invalid
                            // reply.
                            sErrorStr = message.Remove(0, 2); //supprime les deux 1ers caracteres
                            sErrorStr = sErrorStr.Trim();
                            var value_elm = sErrorStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            int j = 0;
                            value_buffer_elm = new int[value_elm.Length];
                            foreach (var s in value_elm)
                            {
                                value_buffer_elm[j] = Variables_globales.ConvertHexStringToInt(s);
                                j++;
                            }
                        }
                        catch
                        {
                            DTCpresent = false;
                            nb_DTC = 0;
                            ListeDTC.Add("\n\rRéponse invalide\n\r");
                            return false;
                        }
                        // Example of the even case: 43 01 23 00 00 yields four bytes, the pair 01
                        // 23 becomes P0123, 00 00 is skipped, and nb_DTC is 1.
                        if (Math.IEEERemainder(Convert.ToDouble(value_buffer_elm.Length), (double)2) == 0) //si un nombre pair d'octets
                        {
                            // An even count below 2 means that no byte was parsed at all.
                            if (value_buffer_elm.Length < 2)
                            {
                                DTCpresent = false;
                                nb_DTC = 0;
                                ListeDTC.Add("\n\rRéponse invalide\n\r");
                                return false;
                            }
                            else
                            {
                                // Stepping by two over an even length keeps i + 1 inside the
                                // array.
                                for (int i = 0; i < value_buffer_elm.Length; i = i + 2)
                                {
                                    if (!((value_buffer_elm[i] == 0x00) & (value_buffer_elm[i + 1] == 0x00)))
                                        ListeDTC.Add(Interpretation(value_buffer_elm[i], value_buffer_elm[i + 1]));
                                }
                                DTCpresent = true;
                                nb_DTC = ListeDTC.Count;
                                return true;
                            }
                        }
                        else
                        {
                            // With an odd count the first byte is read as the number of codes the
                            // reply announces.
                            int Nb_de_DTC = value_buffer_elm[0];
                            // Odd and below 3 means a single byte. 43 00 is accepted as the empty
                            // answer; a lone nonzero count has no codes behind it and is rejected.
                            if (value_buffer_elm.Length < 3)
                            {
                                if (Nb_de_DTC == 0)
                                {
                                    DTCpresent = true;
                                    nb_DTC = 0;
                                    ListeDTC.Add("\n\r        ⇒ Pas de défaut enregistré dans l'ECU\n\r");
                                    return true;
                                }
                                else
                                {

                                    DTCpresent = false;
                                    nb_DTC = 0;
                                    ListeDTC.Add("\n\rRéponse invalide\n\r");
                                    return false;
                                }
                            }
                            else
                            {
                                // Starting at 1 over an odd length leaves an even number of bytes,
                                // so i + 1 stays in range. Example: 43 01 01 23 gives count 1 and
                                // the pair 01 23, decoded as P0123.
                                for (int i = 1; i < value_buffer_elm.Length; i = i + 2) //j'empile à partir du 2eme élément de la trame
                                {
                                    if (!((value_buffer_elm[i] == 0x00) & (value_buffer_elm[i + 1] == 0x00)))
                                        ListeDTC.Add(Interpretation(value_buffer_elm[i], value_buffer_elm[i + 1]));
                                }
                                // Both branches return true. Only DTCpresent records whether the
                                // announced count matched, and nb_DTC holds the codes actually
                                // kept.
                                if (ListeDTC.Count == Nb_de_DTC)
                                {
                                    DTCpresent = true;
                                    nb_DTC = ListeDTC.Count;
                                    return true;
                                }
                                else
                                {
                                    DTCpresent = false;
                                    nb_DTC = ListeDTC.Count;
                                    return true;
                                }

                            }

                        }

                    }
                }

            }
        }

        /// <summary>
        /// Builds a five-character code from two bytes. The top two bits of the first byte pick the
        /// letter (0 P, 1 C, 2 B, 3 U), its low six bits give the next two hex digits, and the
        /// second byte gives the last two. Examples: 0x41, 0x23 gives C0123; 0xC1, 0x00 gives
        /// U0100. A result of P0000 is replaced by the no-fault marker.
        /// </summary>
        private string Interpretation(int highByte, int lowByte)
        {



            int j = 0;
            string StrToDisplay = string.Empty;

            j = (highByte & 0xC0) >> 6;
            switch (j)
            {
                case 0x00:
                    StrToDisplay = StrToDisplay + ("P");
                    break;
                case 0x01:
                    StrToDisplay = StrToDisplay + ("C");
                    break;
                case 0x02:
                    StrToDisplay = StrToDisplay + ("B");
                    break;
                case 0x03:
                    StrToDisplay = StrToDisplay + ("U");
                    break;
            }
            j = highByte & 0x3F;
            // X2 pads each part to at least two hex digits, so 0x01 becomes 01.
            StrToDisplay = StrToDisplay + (j.ToString("X2"));
            StrToDisplay = StrToDisplay + (lowByte.ToString("X2"));
            if (StrToDisplay == "P0000")
                StrToDisplay = "\n\r        ⇒ Pas de défaut enregistré dans l'ECU\n\r";
            return StrToDisplay;
        }
        /// <summary>
        /// Decides from the first two characters of a code whether TrouverEtAfficherLibelle2 uses
        /// the brand table. The second character must parse as a decimal byte. For P the result is
        /// true only when it is 1; for every other letter it is true when it is not 0. Examples:
        /// P1234 true, P0123 false, P2000 false, B1000 true, U0100 false. A string shorter than two
        /// characters, a null string or a non-decimal second character throws, and the catch
        /// returns false.
        /// </summary>
        private bool EstMonoConstructeur(string str)
        {
            try
            {
                int xx = Convert.ToByte(str.Substring(1, 1));
                switch ((Convert.ToChar(str.Substring(0, 1))))
                {
                    case 'B':
                        return (xx != 0);

                    case 'C':
                        return (xx != 0);


                    case 'P':
                        return (xx == 1);

                    case 'U':
                        return (xx != 0);

                    default:
                        return (xx != 0);
                }

            }
            catch { return false; }
        }

        /// <summary>
        /// Picks the label table for one code and returns the looked-up DocumentProperties. The
        /// switch value adds 1 when EstMonoConstructeur is true and 2 when no brand name is set,
        /// giving 0 to 3. Cases 0 and 2 use the standard table and case 1 the brand table; case 3
        /// shows the brand dialog modally, then reads MarqueVehicule.NomDeTable. Example: P1234
        /// with a brand set gives 1 + 0 = 1. Because it can open a window, it runs from UI-thread
        /// callers: RunWorkerCompleted and Demo_Checked.
        /// </summary>
        DocumentProperties TrouverEtAfficherLibelle2(string code_dtc)
        {
            DocumentProperties Libelle_dtc = new DocumentProperties();
            switch (Convert.ToInt16(EstMonoConstructeur(code_dtc)) + 2 * Convert.ToInt16(string.IsNullOrEmpty(Variables_globales.MarqueVehicule.NomConstructeur))) //test sur tb code d'erreurs constructeur et présence constructeur renseigné sur le véhicule
            {
                case 0:
                    {
                        Libelle_dtc = FormerLibelleDTC(Variables_globales.TableStandard, code_dtc);
                        break;
                    }
                case 1:
                    {
                        Libelle_dtc = FormerLibelleDTC(Variables_globales.MarqueVehicule.NomDeTable, code_dtc);
                        break;
                    }
                case 2:
                    {
                        Libelle_dtc = FormerLibelleDTC(Variables_globales.TableStandard, code_dtc);
                        break;
                    }
                case 3: //saisie possible d'un constructeur
                    {
                        Dialog_Choix_Constructeur Dlg_Choix_Constructeur = new Dialog_Choix_Constructeur();
                        var resultat_dlg = Dlg_Choix_Constructeur.ShowDialog().Value;
                        Libelle_dtc = FormerLibelleDTC(Variables_globales.MarqueVehicule.NomDeTable, code_dtc);
                        break;
                    }
            }
            return Libelle_dtc;
        }
        /// <summary>
        /// Shows the texts for the selected list entry. With nothing selected it returns and leaves
        /// the text boxes as they are. The empty string, the no-fault marker and P0000 show the
        /// no-fault texts, and the invalid marker shows the invalid texts. Any other entry is
        /// looked up in ListeDictionnaireDiag, and IsPermanent picks the basic or permanent pair;
        /// with no match both boxes show Libellé inconnu.
        /// </summary>
        private void PermanentDTC()
        {
            // The selected text goes into a SelectionState so that its Contient method can serve
            // as the FindIndex predicate.
            SelectionState selection = new SelectionState();
            if (dtcListBox.SelectedIndex == -1)
            {
                return;
            }
            selection.SelectedText = dtcListBox.SelectedItem.ToString();
            // The markers are compared with their exact line-break framing, so these literals must
            // stay identical to the strings added by VerifMessage and Interpretation.
            if ((selection.SelectedText == string.Empty) | (selection.SelectedText == "\n\r        ⇒ Pas de défaut enregistré dans l'ECU\n\r") | (selection.SelectedText == "P0000"))
            {
                firstTextBox.Text = "PAS DE DEFAUT ENREGISTRE";
                secondTextBox.Text = "Il n'y a aucun élément à afficher";
                return;
            }
            else if (selection.SelectedText == "\n\rRéponse invalide\n\r")
            {
                firstTextBox.Text = "Réponse invalide, ...";
                secondTextBox.Text = "Réponse invalide, ...";
                return;
            }
            int index_dans_LDD = ListeDictionnaireDiag.FindIndex(new Predicate<DocumentProperties>(selection.Contient));
            if (index_dans_LDD < 0)
            {
                {
                    firstTextBox.Text = "Libellé inconnu";
                    secondTextBox.Text = "Libellé inconnu";
                    return;
                }

            }


            if (IsPermanent == false)
            {
                firstTextBox.Text = ListeDictionnaireDiag[index_dans_LDD].GetLibelleEtat();
                secondTextBox.Text = ListeDictionnaireDiag[index_dans_LDD].GetDescription();
            }
            else
            {
                firstTextBox.Text = ListeDictionnaireDiag[index_dans_LDD].GetLibelleEtatPermanent();
                secondTextBox.Text = ListeDictionnaireDiag[index_dans_LDD].GetDescriptionPermanent();
            }
        }
        /// <summary>
        /// Looks one code up in the given table and fills a DocumentProperties with the basic and
        /// permanent texts of the first matching row. The code value is bound as a parameter; the
        /// table name is joined into the SQL text because SQLite parameters cannot stand for
        /// identifiers. No row gives Libellé inconnu with empty descriptions. Any exception gives
        /// Erreur BDD in all four texts.
        /// </summary>
        private DocumentProperties FormerLibelleDTC(string table_name, string strcode_dtc)
        {
            DocumentProperties DTC_libelle = new DocumentProperties();
            DTC_libelle.SetCodeDefaut(strcode_dtc);
            try
            {
                // The command and reader are shared static slots in Variables_globales and are
                // replaced on each call, so lookups must not overlap. Both callers of this method
                // run on the UI thread.
                Variables_globales.MySqlCommandRecherche = new SQLiteCommand();
                Variables_globales.MySqlCommandRecherche.CommandText = "SELECT * FROM " + table_name + " WHERE dtc_or_aft = @code";
                Variables_globales.MySqlCommandRecherche.Parameters.AddWithValue("@code", strcode_dtc);
                Variables_globales.MySqlCommandRecherche.Connection = Variables_globales.MySqlConnectionRecherche;
                Variables_globales.MySqlReaderRecherche = Variables_globales.MySqlCommandRecherche.ExecuteReader();
                if (Variables_globales.MySqlReaderRecherche.Read() == true)
                {
                    DTC_libelle.SetLibelleEtat(Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("libelle_etat_basique")));
                    DTC_libelle.SetDescription(Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("description_basique")));
                    DTC_libelle.SetLibelleEtatPermanent(Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("libelle_etat_permanent")));
                    DTC_libelle.SetDescriptionPermanent(Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("description_permanent")));
                }
                else
                {
                    DTC_libelle.SetLibelleEtat("Libellé inconnu");
                    DTC_libelle.SetDescription(string.Empty);
                    DTC_libelle.SetLibelleEtatPermanent("Libellé inconnu");
                    DTC_libelle.SetDescriptionPermanent(string.Empty);
                }
                // Closing the reader ends this lookup before the next call replaces the shared
                // reader slot.
                Variables_globales.MySqlReaderRecherche.Close();
            }
            catch
            {
                DTC_libelle.SetLibelleEtat("Erreur BDD");
                DTC_libelle.SetDescription("Erreur BDD");
                DTC_libelle.SetLibelleEtatPermanent("Erreur BDD");
                DTC_libelle.SetDescriptionPermanent("Erreur BDD");
            }
            return DTC_libelle;
        }
        /// <summary>
        /// Runs the same lookup as FormerLibelleDTC but writes straight into the two text boxes,
        /// choosing the basic or permanent columns by IsPermanent. With no row, basic mode shows
        /// Libellé inconnu and permanent mode Statut non disponible, each with an empty
        /// description. There is no catch here, so a database exception reaches the caller.
        /// </summary>
        private void AfficherLibelle(string table_name, string strcode_dtc)
        {


            Variables_globales.MySqlCommandRecherche = new SQLiteCommand();
            Variables_globales.MySqlCommandRecherche.CommandText = "SELECT * FROM " + table_name + " WHERE dtc_or_aft = @code";
            Variables_globales.MySqlCommandRecherche.Parameters.AddWithValue("@code", strcode_dtc);
            Variables_globales.MySqlCommandRecherche.Connection = Variables_globales.MySqlConnectionRecherche;
            Variables_globales.MySqlReaderRecherche = Variables_globales.MySqlCommandRecherche.ExecuteReader();
            if (Variables_globales.MySqlReaderRecherche.Read() == true)
            {
                if (IsPermanent == false)
                {
                    firstTextBox.Text = Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("libelle_etat_basique"));
                    secondTextBox.Text = Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("description_basique"));
                }
                else
                {
                    firstTextBox.Text = Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("libelle_etat_permanent"));
                    secondTextBox.Text = Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("description_permanent"));
                }
            }
            else
            {
                if (IsPermanent == false)
                {
                    firstTextBox.Text = "Libellé inconnu";
                    secondTextBox.Text = string.Empty;
                }
                else
                {
                    firstTextBox.Text = "Statut non disponible";
                    secondTextBox.Text = string.Empty;
                }
            }
            Variables_globales.MySqlReaderRecherche.Close();
        }


        /// <summary>
        /// Reads one reply through ReceiveString and joins a multi-line response. Lines are split
        /// on carriage returns and trimmed, and an empty reply gives 'Pas de réponse '. A first
        /// line that is not three characters long is returned as it is. Otherwise characters 1–2 of
        /// that line give the byte count n in hex, the following lines must start with 0:, 1: and
        /// so on, and their data is joined and cut to n bytes.
        /// </summary>
        private string LireInfoTGW()
        {
            string rep = string.Empty;
            string rep2 = string.Empty;
            rep = Variables_globales.PtrCommunicationPC.ReceiveString();
            Variables_globales.AfficheMsgTrace("Message reçu: " + rep, true);
            string[] ss = rep.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length == 0) //reponse vide
            {
                rep = "Pas de réponse ";
                return rep;
            }
            string test;
            for (int j = 0; j < ss.Length; j++)
            {
                rep2 = string.Empty;
                rep2 = ss[j].Replace('\r', ' ');
                rep2 = rep2.Trim();
                ss[j] = rep2;
            }
            if (ss[0].Length != 3) //pas d'echo au début
            {
                return ss[0];
            }
            int nb_octet_msg_reçu = 0;
            try
            {
                nb_octet_msg_reçu = Variables_globales.ConvertHexStringToInt(ss[0].Substring(1, 2));
            }
            catch
            {
                rep = "Recep non valide ";
                return rep;
            }
            // The formula gives the first data line six bytes and each later line seven. Example:
            // n = 0x14 = 20 gives (20 − 6) / 7 = 2 full lines with remainder 0, so 1 + 2 + 0 = 3
            // data lines. n = 10 gives 0 full lines with remainder 4, so 2 data lines.
            int nb_ligne_total = (nb_octet_msg_reçu - 6) / 7;
            int nb_octet_reste = (nb_octet_msg_reçu - 6 - nb_ligne_total * 7);
            int nb_ligne_a_lire = 1 + nb_ligne_total + Convert.ToInt32(nb_octet_reste > 0);
            // ss[0] is the count line, so the data lines need ss.Length of at least the line count
            // plus one.
            if (ss.Length < nb_ligne_a_lire + 1)
            {
                rep = "Trame non complete";
                return rep;
            }

            rep = string.Empty;
            for (int j = 0; j < nb_ligne_a_lire; j++)
            {
                rep2 = ss[j + 1];
                Variables_globales.AfficheMsgTrace("Ligne N°" + j.ToString() + ":" + rep2, true);
                // The first two characters must equal the expected index and colon; a line out of
                // order ends the read with Biterreur:.
                test = rep2.Substring(0, 2);
                string monteur = j.ToString() + ":";
                if (test != monteur)
                {
                    rep = "Biterreur:";
                    return rep;
                }
                rep += rep2.Substring(2);
            }

            // Taking exactly n tokens drops anything after the nth. Fewer than n tokens throws an
            // IndexOutOfRangeException, which is caught as Recep non valide.
            try
            {
                string[] split_octet = rep.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                rep = string.Empty;
                for (int j = 0; j < nb_octet_msg_reçu; j++)
                {
                    rep = rep + split_octet[j] + " ";
                }
                rep = rep.Trim();
            }
            catch
            {
                rep = "Recep non valide ";
            }
            return rep;
        }

        /// <summary>
        /// Runs on the worker thread and talks to the adapter. It sends 0101 up to five times until
        /// the first VerifMessage accepts a reply. For the default interface with
        /// InterfaceProtocole 6 or 8 it then configures headers, and it sends 03 up to five times
        /// until the second VerifMessage accepts a reply. Results go into shared fields that
        /// RunWorkerCompleted reads. Label updates go through Dispatcher.Invoke because the label
        /// belongs to the UI thread.
        /// </summary>
        void bwLoadSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            SetLabelTextDelegate update_label = new SetLabelTextDelegate(UpdateLabelContent);

            Dispatcher.Invoke(update_label, new Object[] { progressLabel, "Lecture des DTC constructeurs" }); //update label content
            // Each mode 03 parse below replaces this list through its out argument.
            ListeDescriptionDiag = new List<string>();
            ListeDescriptionDiag.Clear();



            int iter = 0;
            string tgw_temp;
            string commande;
            do
            {
                commande = "0101\r";
                // A send failure is swallowed; whether the try counts is decided by the read that
                // follows.
                try
                {
                    switch (Variables_globales.InterfaceUtilise)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANbcc_WriteMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, commande);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.J2534_ELM_SendMessages(commande);
                            break;
                        default:
                            Variables_globales.PtrCommunicationPC.TransmitString(commande);
                            break;
                    }
                }
                catch
                {
                }
                Variables_globales.AfficheMsgTrace("Envoi  " + commande, true);
                // The read comes after a fixed 330 ms pause for every interface in this loop.
                Thread.Sleep(330);
                try
                {
                    switch (Variables_globales.InterfaceUtilise)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANbcc_ReadMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, out tgw_temp, Variables_globales.I_max_tgw);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            tgw_temp = Variables_globales.J2534_ELM_LireMessages().Text;
                            break;
                        default:
                            tgw_temp = Variables_globales.RecevoirTGWBlock().Text;
                            break;
                    }
                }
                catch
                {
                    // The substitute text does not start with 41 01, so a read exception counts as
                    // a failed try.
                    tgw_temp = "TGW Erreur de communication série";
                }
                // True means a usable 0101 reply and stops the loop. After five failures m_IsError
                // is false, and NbError and LampMIL hold 0 and false from the last parse.
                m_IsError = VerifMessage(tgw_temp, out NbError, out LampMIL);
                if (m_IsError == true)
                {
                    Variables_globales.AfficheMsgTrace("Message reçu: " + sErrorStr, true);
                    Variables_globales.AfficheMsgTrace("NbError:" + NbError.ToString(), true);
                    Variables_globales.AfficheMsgTrace("Lamp:" + LampMIL.ToString(), true);
                    break;
                }
                iter++;
                Variables_globales.AfficheMsgTrace("Message reçue invalide: " + sErrorStr, true);

            } while (iter < 5);
            Dispatcher.Invoke(update_label, new Object[] { progressLabel, "Lecture des DTC standards" }); //update label content
            iter = 0;

            // Only the default interface with InterfaceProtocole 6 or 8 gets the header setup; the
            // USBCAN and J2534 branches only log the interface name.
            switch (Variables_globales.InterfaceUtilise)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    Variables_globales.AfficheMsgTrace("Interface USBCAN-2A", false);
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.AfficheMsgTrace("Interface GODIAG J2534", false);
                    break;
                default:
                    if ((Variables_globales.InterfaceProtocole == 6 | Variables_globales.InterfaceProtocole == 8))
                    {
                        Variables_globales.AfficheMsgTrace("Envoi  ATPBA1071F101F140", false);
                        Variables_globales.ConfigurerHeaderZENTEVEL();
                    }
                    break;
            }

            do
            {
                commande = "03\r";
                try
                {
                    switch (Variables_globales.InterfaceUtilise)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANbcc_WriteMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, commande);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.J2534_ELM_SendMessages(commande);
                            break;
                        default:
                            Variables_globales.PtrCommunicationPC.TransmitString(commande);
                            break;
                    }
                }
                catch
                {
                }
                Variables_globales.AfficheMsgTrace("Envoi  " + commande, true);
                // USBCAN reads without the 330 ms wait. The other interfaces wait, and with
                // InterfaceProtocole 6 or 8 they wait another 350 ms inside the read branch.
                if (Variables_globales.InterfaceUtilise != Variables_globales.Interface.USBCAN_2A)
                {
                    System.Threading.Thread.Sleep(330);
                }
                try
                {
                    if (Variables_globales.InterfaceProtocole == 6 | Variables_globales.InterfaceProtocole == 8)
                    {
                        switch (Variables_globales.InterfaceUtilise)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                CanAdapter.CANbcc_ReadMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, out tgw_temp, Variables_globales.I_max_tgw);
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                System.Threading.Thread.Sleep(350);
                                tgw_temp = Variables_globales.J2534_ELM_LireMessages().Text;
                                break;
                            default:
                                System.Threading.Thread.Sleep(350);
                                TimedLine ligne_zentevel;
                                Variables_globales.PtrCommunicationPC.ReceiveTimedLine(out ligne_zentevel, 1000u, Variables_globales.InterfaceUtilise);
                                tgw_temp = ligne_zentevel.Text;
                                break;
                        }
                    }
                    else
                    {
                        switch (Variables_globales.InterfaceUtilise)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                CanAdapter.CANbcc_ReadMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, out tgw_temp, Variables_globales.I_max_tgw);
                                break;
                            case Variables_globales.Interface.GODIAG_J2534:
                                tgw_temp = Variables_globales.J2534_ELM_LireMessages().Text;
                                break;
                            default:
                                TimedLine ligne;
                                Variables_globales.PtrCommunicationPC.ReceiveTimedLine(out ligne, 1000u, Variables_globales.InterfaceUtilise);
                                tgw_temp = ligne.Text;
                                break;
                        }
                    }
                    Variables_globales.AfficheMsgTrace("Réponse reçue: " + tgw_temp, true);
                }
                catch
                {
                    // As in the 0101 loop, the substitute text fails the 43 check, so the loop
                    // retries.
                    tgw_temp = "TGW Erreur de communication série";
                    Variables_globales.AfficheMsgTrace(tgw_temp, false);
                }
                // Each try overwrites ListeDescriptionDiag, so after five failures it holds the
                // invalid marker from the last try.
                m_IsValid = VerifMessage(tgw_temp, out bDTCPresent, out NbDTC2, out ListeDescriptionDiag);
                if (m_IsValid == true)
                {
                    break;
                }
                iter++;
                Variables_globales.AfficheMsgTrace("Message reçue invalide: " + sErrorStr, true);
                Variables_globales.AfficheMsgTrace("NbDTC (DTC standards):" + bDTCPresent.ToString(), false);
                Variables_globales.AfficheMsgTrace("IsPermanent:" + NbDTC2.ToString(), false);
                // At most five tries, as in the 0101 loop, but the limit is checked inside the
                // body.
                if (iter >= 5) break;
            }
            while (true);
            if (m_IsValid == true)
            {
                Variables_globales.AfficheMsgTrace("Message reçu: " + sErrorStr, true);
                Variables_globales.AfficheMsgTrace("NbDTC (DTC standards):" + bDTCPresent.ToString(), false);
                Variables_globales.AfficheMsgTrace("IsPermanent:" + NbDTC2.ToString(), false);
            }
            Dispatcher.Invoke(update_label, new Object[] { progressLabel, "Affichage des informations" }); //update label content
            // For InterfaceProtocole 6 or 8 on the default interface, a closing command is sent
            // after the label update, and its reply block is read and not used.
            if (Variables_globales.InterfaceProtocole == 6 | Variables_globales.InterfaceProtocole == 8)
            {
                switch (Variables_globales.InterfaceUtilise)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        break;
                    case Variables_globales.Interface.GODIAG_J2534:
                        break;
                    default:
                        Variables_globales.PtrCommunicationPC.TransmitString("ATPBA1F111F1811");
                        Variables_globales.AfficheMsgTrace("ATPBA1F111F1811", true);
                        Variables_globales.RecevoirTGWBlock();
                        break;
                }

            }
        }
        /// <summary>
        /// Clears codes after confirmation; Cancel leaves everything unchanged. It sends 04 through
        /// the active interface, waits, reads and traces the reply, then resets the page to the
        /// no-fault state and records the erase in the report, whatever the reply text was. The
        /// pauses run on the UI thread, so the window does not respond during them.
        /// </summary>
        private void effacer_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult resultat = System.Windows.MessageBox.Show("Cet effacement sera enregistré dans le rapport : continuer?", "ATTENTION!!!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (resultat == MessageBoxResult.OK)
            {
                MessageBox.Show("Patientez la mise à jour se fera automatiquement dans quelques secondes ", "Effacement", MessageBoxButton.OK, MessageBoxImage.Information);
                try
                {
                    switch (Variables_globales.InterfaceUtilise)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANbcc_WriteMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, "04" + "\r");
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.J2534_ELM_SendMessages("04" + "\r");
                            break;
                        default:
                            Variables_globales.PtrCommunicationPC.TransmitString("04" + "\r");
                            break;
                    }
                }
                catch
                {
                }
                Variables_globales.AfficheMsgTrace("Envoi  04", true);
                System.Threading.Thread.Sleep(330);

                string result;
                try
                {
                    switch (Variables_globales.InterfaceUtilise)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANbcc_ReadMailbox(CanAdapter.CANDevice, CanAdapter.CANIndex, (uint)CanAdapter.CANChannel, out result, Variables_globales.I_max_tgw);
                            break;
                        case Variables_globales.Interface.GODIAG_J2534:
                            System.Threading.Thread.Sleep(330);
                            result = Variables_globales.J2534_ELM_LireMessages().Text;
                            break;
                        default:
                            System.Threading.Thread.Sleep(330);
                            result = Variables_globales.RecevoirTGWBlock().Text;
                            break;
                    }
                }
                catch
                {
                    result = "TGW Erreur de communication série";
                }
                Variables_globales.AfficheMsgTrace("Message reçu: " + result, true);

                // Display after the erase: the count text, the gauge and green images, MIL off,
                // and P0000 as the only list entry.
                codeTextBox.Text = "Aucun défaut enregistré";
                dtcListBox.Items.Clear();
                Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Gauge-1.png");
                Bmp = new BitmapImage(Src);
                mainImage.Source = Bmp;
                Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Rond_Vert.png");
                Bmp = new BitmapImage(Src);
                statusImage.Source = Bmp;
                statusLabel.Content = "    Voyant MIL éteint    ";
                // P0000 is one of the strings PermanentDTC maps to the no-fault texts, which
                // matches the text set just below.
                dtcListBox.Items.Add("P0000");
                dtcListBox.SelectedIndex = 0;
                firstTextBox.Text = "PAS DE DEFAUT ENREGISTRE";
                secondTextBox.Text = "Il n'y a aucun élément à afficher";
                MessageBox.Show(" Mise à jour des informations dans quelques secondes ",
                                   "Effacement", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                AjoutRapport.ListeDesObjets.Add("Effacement des DTC :" + "OK");
            }
        }

        /// <summary>
        /// Demo path that bypasses the vehicle. It counts the rows in dtc_demo, draws a random id
        /// from 1 to that count, reads that row's code, and shows it as a single fault with the MIL
        /// lit. The code's labels are appended to ListeDictionnaireDiag so that PermanentDTC,
        /// called last, can find them.
        /// </summary>
        private void Demo_Checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Mode démonstration : lecture d'un DTC aléatoire", "Effacement", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Random rnd = new Random();
            Variables_globales.MySqlCommandRecherche = new SQLiteCommand();
            Variables_globales.MySqlCommandRecherche.CommandText = "SELECT COUNT(*) FROM dtc_demo";
            Variables_globales.MySqlCommandRecherche.Connection = Variables_globales.MySqlConnectionRecherche;
            // The index is floor(count × a value in [0,1)) + 1, so it ranges from 1 to count:
            // with 10 rows it is 1 to 10. A count above 32767 makes Convert.ToInt16
            // throw.
            int index_demo = Convert.ToInt16(1 + Math.Floor(Convert.ToInt32(Variables_globales.MySqlCommandRecherche.ExecuteScalar()) * rnd.NextDouble()));
            Variables_globales.MySqlCommandRecherche = new SQLiteCommand();
            Variables_globales.MySqlCommandRecherche.CommandText = "SELECT * FROM dtc_demo WHERE id = '" + index_demo.ToString() + "'";
            Variables_globales.MySqlCommandRecherche.Connection = Variables_globales.MySqlConnectionRecherche;
            Variables_globales.MySqlReaderRecherche = Variables_globales.MySqlCommandRecherche.ExecuteReader();
            Variables_globales.MySqlReaderRecherche.Read();
            sLaunch = Variables_globales.MySqlReaderRecherche.GetString(Variables_globales.MySqlReaderRecherche.GetOrdinal("dtc_or_aft"));
            Variables_globales.MySqlReaderRecherche.Close();
            // The count box shows 1 because the demo loads exactly one code.
            codeTextBox.Text = "1";
            Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Gauge-1.png");
            Bmp = new BitmapImage(Src);
            mainImage.Source = Bmp;
            Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Rond_Rouge.png");
            Bmp = new BitmapImage(Src);
            statusImage.Source = Bmp;
            statusLabel.Content = "     Voyant MIL allumé     ";
            mainImage.Source = Bmp;
            // Appended before the list is filled, so the lookup in PermanentDTC finds this code;
            // earlier entries stay in the list.
            ListeDictionnaireDiag.Add(TrouverEtAfficherLibelle2(sLaunch));
            dtcListBox.Items.Clear();
            dtcListBox.Items.Add(sLaunch);
            dtcListBox.SelectedIndex = 0;
            PermanentDTC();
        }

        /// <summary>
        /// Switches the text boxes to the permanent texts of the selected code.
        /// </summary>
        private void Check_permanentdtc(object sender, RoutedEventArgs e)
        {
            IsPermanent = true;
            PermanentDTC();
        }

        /// <summary>
        /// Switches back to the basic texts; it differs from Check_permanentdtc only in the value
        /// given to IsPermanent.
        /// </summary>
        private void check_permanentdtc(object sender, RoutedEventArgs e)
        {
            IsPermanent = false;
            PermanentDTC();
        }



        /// <summary>
        /// Target of SetLabelTextDelegate. The control is cast to Label, so the argument must be a
        /// Label such as progressLabel.
        /// </summary>
        void UpdateLabelContent(Control ctrl, string content)
        {
            ((Label)ctrl).Content = content;
        }
        /// <summary>
        /// Signature matching UpdateLabelContent, so DoWork can pass it to Dispatcher.Invoke with
        /// an argument array.
        /// </summary>
        private delegate void SetLabelTextDelegate(Control cntrl, string value);


        /// <summary>
        /// Runs on the UI thread after DoWork ends. It resets the USBCAN or J2534 adapter, enables
        /// the return and clear buttons, and looks up a label for each real code. It then fills the
        /// lamp display, list and report, and ends with one summary chosen from the lamp, count and
        /// code-list results.
        /// </summary>
        void bwLoadSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Variables_globales.AfficheMsgTrace("Fonction DTC zone confort RunWorkerCompleted", false);


            // Only USBCAN and J2534 have a branch here; other interfaces are left as DoWork left
            // them.
            switch (Variables_globales.InterfaceUtilise)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.CANbcc_ResetChip(CanAdapter.CANDevice, CanAdapter.CANIndex, CanAdapter.CANChannel);
                    break;
                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.J2534_CANbcc_StopChip();
                    Variables_globales.J2534_CANbcc_DeInit();
                    Variables_globales.J2534_CANbcc_StopChip();
                    break;
            }
            returnButton.IsEnabled = true;
            clearButton.IsEnabled = true;
            // Rebuilt from scratch, so labels that Demo_Checked appended earlier are dropped.
            ListeDictionnaireDiag = new List<DocumentProperties>();

            foreach (string DTC in ListeDescriptionDiag)
            {
                // Invalid-reply and no-fault entries are not looked up, so they never reach the report table.
                if ((DTC.Contains("Réponse invalide") == false) && (DTC.Contains("Pas de défaut") == false))
                {
                    ListeDictionnaireDiag.Add(TrouverEtAfficherLibelle2(DTC));
                }
            }


            // The count and lamp are shown only when a 0101 reply parsed; otherwise the count box
            // and lamp image keep their previous content.
            if (m_IsError == true)
            {
                codeTextBox.Text = NbError.ToString();
                if (LampMIL == true)
                {
                    Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Rond_Rouge.png");
                    Bmp = new BitmapImage(Src);
                    statusImage.Source = Bmp;
                    statusLabel.Content = "     Voyant MIL allumé     ";
                }
                else
                {
                    Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Rond_Vert.png");
                    Bmp = new BitmapImage(Src);
                    statusImage.Source = Bmp;
                    statusLabel.Content = "    Voyant MIL éteint    ";
                }
            }
            JV_error = 1;
            // The table has a header row plus one row per looked-up code, in three columns with
            // relative widths 1, 2 and 3. With two codes it is 3 × 3.
            if (ListeDictionnaireDiag.Count > 0)
            {
                AjoutRapport.ListeDesObjets.Add("Il y a " + ListeDictionnaireDiag.Count.ToString() + " défaut(s) présent(s) dans l'ECU");
                ReportElement[,] Tab = new ReportElement[ListeDictionnaireDiag.Count + 1, 3];
                for (int i = 0; i < 3; i++)
                {
                    Tab[0, i] = new ReportElement();
                    Tab[0, i].Content = string.Empty;
                    Tab[0, i].FontStyle = ReportElement.ReportFontStyle.FORMAT_BOLD;
                    Tab[0, i].Alignement = ReportElement.ReportAlignment.ALIGNEMENT_CENTER;
                }

                Tab[0, 0].Content = "N°";
                Tab[0, 0].Relative_width = 1;
                Tab[0, 1].Content = "DTC";
                Tab[0, 1].Relative_width = 2;
                Tab[0, 2].Content = "Libellé d'erreur";
                Tab[0, 2].Relative_width = 3;

                for (int i = 0; i < ListeDictionnaireDiag.Count; i++)
                {
                    Tab[i + 1, 0] = new ReportElement();
                    Tab[i + 1, 0].Content = Convert.ToString(i + 1);
                    Tab[i + 1, 0].Alignement = ReportElement.ReportAlignment.ALIGNEMENT_CENTER;

                    Tab[i + 1, 1] = new ReportElement();
                    Tab[i + 1, 1].Content = ListeDictionnaireDiag[i].GetCodeDefaut();
                    Tab[i + 1, 1].Alignement = ReportElement.ReportAlignment.ALIGNEMENT_CENTER;
                    Tab[i + 1, 2] = new ReportElement();
                    Tab[i + 1, 2].Content = ListeDictionnaireDiag[i].GetLibelleEtat();
                    Tab[i + 1, 2].Alignement = ReportElement.ReportAlignment.ALIGNEMENT_CENTER;



                }
                AjoutRapport.ListeDesObjets.Add(Tab);

                // The list box receives every parsed entry, while the table holds only the
                // looked-up ones.
                foreach (string DTC2 in ListeDescriptionDiag)
                {
                    dtcListBox.Items.Add(DTC2);
                    Variables_globales.AfficheMsgTrace("ListeDescriptionDTCspe..." + JV_error.ToString() + ":" + DTC2, false);
                    JV_error++;
                }
            }
            else if (m_IsValid == true)
            {
                // A valid reply without codes: 00 00 pairs only, or a count of 0.
                Variables_globales.AfficheMsgTrace("\n\r        ⇒ Pas de défaut enregistré dans l'ECU\n\r", false);
                dtcListBox.Items.Add("\n\r        ⇒ Pas de défaut enregistré dans l'ECU\n\r");
                AjoutRapport.ListeDesObjets.Add("Pas de défaut enregistré dans l'ECU");
            }
            else
            {
                // Reached when the 03 reply never parsed, so only the invalid-reply marker is
                // left.
                Variables_globales.AfficheMsgTrace("Réponse invalide pour ce calculateur", false);
                dtcListBox.Items.Add("Réponse invalide pour ce calculateur");
                AjoutRapport.ListeDesObjets.Add("Réponse invalide");
            }
            // Each branch above adds at least one item, so index 0 exists.
            dtcListBox.SelectedIndex = 0;

            // The value is 4 × (MIL off) + 2 × (NbError > 0) + (NbDTC2 ≠ NbError), from 0 to 7.
            // Example: MIL on, NbError 2 and NbDTC2 2 give 0 + 2 + 0 = 2. With no 0101 reply the
            // MIL is off and NbError is 0, giving 4, or 5 when the 03 reply held codes.
            int mode_de_succes = (4 * Convert.ToInt16(LampMIL == false) + 2 * Convert.ToInt16(NbError > 0) + Convert.ToInt16(NbDTC2 != NbError));
            switch (mode_de_succes)
            {
                // 0: the lamp is on and both counts are zero.
                case 0:
                    System.Windows.MessageBox.Show("Correct lecture des Codes Pannes. Continuer", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Correct lecture des Codes Pannes. Continuer", false);
                    return;
                // 1: the lamp is on and 0101 gave no count, but the 03 list holds codes.
                case 1:
                    System.Windows.MessageBox.Show("Un problème persiste sur le nombre de DTC, il y en a plus de stockés que de persistants : à confirmer par un test direct!", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Un problème persiste sur le nombre de DTC, il y en a plus de stockés que de persistants : à confirmer par un test direct!", false);
                    return;
                // 2: the lamp is on and the 03 count matches the nonzero 0101 count; only the
                // gauge image changes and no dialog is shown.
                case 2:
                    Variables_globales.AfficheMsgTrace("Pas de DTC permanents disponibles, correct lecture des Codes Pannes. Continuer", false);
                    Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Gauge-1.png");
                    Bmp = new BitmapImage(Src);
                    mainImage.Source = Bmp;
                    return;
                // 3: the lamp is on and 0101 reports codes, but the 03 count differs.
                case 3:
                    System.Windows.MessageBox.Show("Un problème persiste sur le nombre de DTC, il y en a moins de stockés que de persistants : à confirmer par un test direct!", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Un problème persiste sur le nombre de DTC, il y en a moins de stockés que de persistants : à confirmer par un test direct!", false);

                    return;
                // 4: the lamp is off and neither reply gave codes; this is traced and the gauge
                // image set, with no dialog.
                case 4:
                    Variables_globales.AfficheMsgTrace("Problème lecture des Codes Pannes", false);
                    Src = new Uri("pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Gauge-1.png");
                    Bmp = new BitmapImage(Src);
                    mainImage.Source = Bmp;
                    return;
                // 5: the lamp is off with no 0101 count, but the 03 list holds codes.
                case 5:
                    System.Windows.MessageBox.Show("Un problème persiste sur la lecture des DTC Standards", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Problème lecture des Codes Pannes", false);
                    return;
                // 6: the lamp is off while 0101 and 03 report the same nonzero count.
                case 6:
                    System.Windows.MessageBox.Show("Un problème persiste sur la lecture des DTC Permanents", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Problème lecture des Codes Pannes", false);
                    return;
                // 7: the lamp is off, 0101 reports codes, and the 03 count differs.
                case 7:
                    System.Windows.MessageBox.Show("Un problème persiste sur la lecture des DTC", "Résultat :", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Variables_globales.AfficheMsgTrace("Problème lecture des Codes Pannes", false);
                    return;
                default:
                    Variables_globales.AfficheMsgTrace("Pb dans les conditions du case", false);
                    return;
            }
        }



        /// <summary>
        /// Commits this page's report item to the global report, then navigates to a new main menu
        /// page.
        /// </summary>
        private void buttonadd_Click(object sender, RoutedEventArgs e)
        {
            Variables_globales.Rapport.ListeReportItem.Add(AjoutRapport);
            MenuPrincipal EcranPrincipal = new MenuPrincipal();
            NavigationService.Navigate(EcranPrincipal);
        }

        /// <summary>
        /// Any selection change refreshes the text boxes through PermanentDTC, which returns early
        /// when the selection is cleared.
        /// </summary>
        private void lstBoxMessage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PermanentDTC();
        }

        private sealed partial class SelectionState
        {
            /// <summary>
            /// Holds the selected list text for the predicate that PermanentDTC passes to
            /// FindIndex.
            /// </summary>
            public string SelectedText;
        }
    }
}
