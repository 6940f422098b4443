/*
 * Reads an ECU's permanent trouble codes in two phases and shows them with their descriptions.
 * Button_permanent_codes starts a BackgroundWorker that sends HS_OBD's status command and parses
 * the reply with the three-argument method_confirmation_permanent. It then sends the data command
 * and parses the code list with the four-argument overload, trying each phase up to five times.
 * Results reach Affichage_DTC_Permanent through instance fields; it runs after the worker ends,
 * fills the list and cross-checks both phases. Selecting an entry looks up its text in an SQLite
 * table chosen from the code and the vehicle brand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour DTC_Permanent.xaml
    /// </summary>
    public sealed partial class DTC_permanent : Page
    {
        public DTC_permanent()
        {
            this.InitializeComponent();
        }

        #region Declaration de variables

        /// <summary>
        /// A new worker is made per click. Its DoWork runs off the UI thread, and its completion
        /// handler runs back on the UI thread because RunWorkerAsync is called from it.
        /// </summary>
        BackgroundWorker bw;

        /// <summary>
        /// Set by the status parse in the worker and read by the completion handler to decide
        /// whether the count box and MIL image are updated.
        /// </summary>
        bool succes; // resultat de l'analyse numero positif ok nok
        /// <summary>
        /// Bit 7 of the status byte, as extracted by the three-argument parser; false whenever that
        /// parse fails.
        /// </summary>
        bool is_dtc; // si 1 le MIL est allumer
        /// <summary>
        /// Toggled by the radio buttons; when true, the lookup reads the Italian and English
        /// description columns instead of the French one and the plain description.
        /// </summary>
        bool italian_forced; // force la recherche dans la table italienne

        BitmapImage bitmap;
        Uri uri;

        /// <summary>
        /// Low seven bits of the status byte; compared with numberdtc_check in the final
        /// consistency switch.
        /// </summary>
        int number_dtc; // nombre de defaut

        /// <summary>
        /// Number of codes the data parse actually listed, so that a mismatch with number_dtc can
        /// be detected.
        /// </summary>
        int numberdtc_check;
        bool defauts_ok_check;
        bool mil_ok_check;
        /// <summary>
        /// Code drawn at random from the dtc table by the clear button and shown as the only list
        /// entry.
        /// </summary>
        String valueToSend;

        /// <summary>
        /// Replaced by every data parse attempt, so it holds a single "Erreur" after a failed
        /// attempt and the decoded codes after a successful one; the completion handler lists every
        /// entry.
        /// </summary>
        List<string> list_errors_code;

        /// <summary>
        /// Last cleaned reply, written by both parsers and used only in debug log lines.
        /// </summary>
        String valueDTC;
        /// <summary>
        /// Attempt counter shared by both retry loops and reset to zero before each.
        /// </summary>
        int check_loop;

        #endregion

        public void Button_permanent_codes(object sender, RoutedEventArgs e)
        {
            // Drops every back-stack entry, so Back cannot return to pages visited before this
            // scan.
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
            // Clears the previous scan's codes, since the completion handler only appends to the
            // list.
            this.listBoxDTC.Items.Clear();

            HS_OBD.method_debug_save(HS_OBD.bstr_Command_Affichage_queue);
            HS_OBD.method_debug_save(HS_OBD.bstr_Command_Test);
            HS_OBD.method_debug_save(HS_OBD.bstr_Command_Affichage_queue);

            bw = new BackgroundWorker();
            bw.DoWork += Methodes_Recuperation_Permanent;
            bw.RunWorkerCompleted += Affichage_DTC_Permanent;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Parses the status reply. Carriage returns and '&gt;' prompts become spaces and are
        /// trimmed off. The reply must be at least 17 characters and begin with the five-character
        /// HS_OBD.Entete_Status. The hex byte at characters 6-7 is the status: bit 7 gives isDTC
        /// and the low seven bits give the count. Example: status "83" gives 0x83 &amp; 0xF0 =
        /// 0x80, shifted right by 7 is 1, so isDTC is true, and 0x83 &amp; 0x7F gives 3 codes.
        /// Every rejection sets both outputs to 0 and false.
        /// </summary>
        bool method_confirmation_permanent(String stringResult, out int NumberCodes, out bool isDTC)
        {
            stringResult = stringResult.Replace('\r', ' '); // retire le\r et le " "
            stringResult = stringResult.Replace('>', ' '); // retire le ">" et " "
            stringResult = stringResult.Trim(); // supprime les espaces avant et apres

            valueDTC = stringResult; // Trace

            if (stringResult == string.Empty)
            {
                NumberCodes = 0;
                isDTC = false;
                return false;
            }

            //----------------------
            // Protocole OBD II
            //----------------------
            int taille_bytes = 4;
            // The minimum is the 5-character header plus 3 characters for each of 4 bytes: 5 + 3 *
            // 4 = 17.
            int taille_min = 5 + 3 * taille_bytes;
            if (stringResult.Length < taille_min)
            {
                NumberCodes = 0;
                isDTC = false;
                return false;
            }

            string firstCode = stringResult.Substring(0, 5);
            if (firstCode != HS_OBD.Entete_Status)
            {
                NumberCodes = 0;
                isDTC = false;
                return false;
            }

            // Characters 6 and 7 hold the status byte; character 5 is skipped.
            int a_dtc_status = HS_OBD.ConvertHexByteStringToInt(stringResult.Substring(6, 2));

            // is_dtc = MIL = 0 ou 1
            isDTC = (((a_dtc_status & 0xF0) >> 7) == 1);

            // Nombre de DTC sur les 7 bits de poids faible
            NumberCodes = a_dtc_status & 0x7F;

            return true;
        }

        /// <summary>
        /// Parses the data reply into code strings. The outputs start cleared, and each rejection
        /// puts a single "Erreur" in the list so the page shows the failure. After the "47" header,
        /// the rest is read as hex bytes. Example: "47 01 01 23" gives bytes 01 01 23. That is an
        /// odd count, so 01 is the announced count. The pair 01 23 decodes to "P0123", the counts
        /// match, and the method returns true with one code.
        /// </summary>
        bool method_confirmation_permanent(string stringResult, out bool bln_isDTC, out int int_NumberCodes, out List<string> _list_errors_code)
        {
            bln_isDTC = false;
            int_NumberCodes = 0;
            _list_errors_code = new List<string>();
            _list_errors_code.Clear();

            stringResult = stringResult.Replace('\r', ' '); // retire le\r et le " "
            stringResult = stringResult.Replace('>', ' '); // retire le ">" et " "
            stringResult = stringResult.Trim(); // supprime les espaces avant et apres

            valueDTC = stringResult; // Trace

            if (stringResult == string.Empty)
            {
                bln_isDTC = false;
                int_NumberCodes = 0;
                _list_errors_code.Add("Erreur");
                return false;
            }

            //-------------------------------------
            // Protocole ISO-9141-2 / ISO-14230-4
            //-------------------------------------
            int TailleCritereBytes = 5;
            // Guards the Substring(0, 2) below; replies under five characters are rejected before
            // any header check.
            if (stringResult.Length < TailleCritereBytes)
            {
                bln_isDTC = false;
                int_NumberCodes = 0;
                _list_errors_code.Add("Erreur");
                return false;
            }

            // The first two characters must be exactly "47"; everything after them is the byte
            // payload.
            string Entete_plainte = stringResult.Substring(0, 2);
            string Entete_normal = "47";
            if (Entete_plainte != Entete_normal)
            {
                bln_isDTC = false;
                int_NumberCodes = 0;
                _list_errors_code.Add("Erreur");
                return false;
            }

            int[] tab_ISO_Tableau_Bytes;
            // If converting any token throws, the catch rejects the whole reply.
            try
            {
                valueDTC = stringResult.Remove(0, 2);
                valueDTC = valueDTC.Trim();
                // Empty entries are dropped, so runs of spaces produce no empty tokens.
                string[] listChaine = valueDTC.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                tab_ISO_Tableau_Bytes = new int[listChaine.Length];
                foreach (string chaine in listChaine)
                {
                    tab_ISO_Tableau_Bytes[i] = HS_OBD.ConvertHexByteStringToInt(chaine);
                    i++;
                }
            }
            catch
            {
                bln_isDTC = false;
                int_NumberCodes = 0;
                _list_errors_code.Add("Erreur");
                return false;
            }

            //---------------------------------
            // decompositions name error parity
            //---------------------------------
            if ((Convert.ToDouble(tab_ISO_Tableau_Bytes.Length) % 2) == 0)
            {
                // An even byte count is read as code pairs starting at index 0; an odd count goes
                // to the else branch, where index 0 is an announced count followed by pairs.
                if (tab_ISO_Tableau_Bytes.Length < 2)
                {
                    bln_isDTC = false;
                    int_NumberCodes = 0;
                    _list_errors_code.Add("Erreur");
                    return false;
                }

                for (int bps = 0; bps < tab_ISO_Tableau_Bytes.Length; bps = bps + 2)
                {
                    // All-zero pairs are skipped, so zero padding adds no entry. Example: bytes 01
                    // 23 00 00 give only "P0123" and a count of 1.
                    if ((tab_ISO_Tableau_Bytes[bps] != 0) | (tab_ISO_Tableau_Bytes[bps + 1] != 0))
                    {
                        //application methode decompositions name error
                        _list_errors_code.Add(method_resultat_decomposition_name_error(tab_ISO_Tableau_Bytes[bps], tab_ISO_Tableau_Bytes[bps + 1]));
                    }
                }

                // An even payload with only zero pairs still returns true with an empty list,
                // which the completion handler shows as "No err".
                bln_isDTC = true;
                int_NumberCodes = _list_errors_code.Count;
                return true;
            }
            else
            {
                // The first byte is the number of codes the ECU announces.
                int difference = tab_ISO_Tableau_Bytes[0];
                // With an odd count this means a single byte: 00 reads as "no codes", and anything
                // else as an error.
                if (tab_ISO_Tableau_Bytes.Length < 3)
                {
                    if (difference == 0)
                    {
                        bln_isDTC = true;
                        int_NumberCodes = 0;
                        _list_errors_code.Add("No err");
                        return true;
                    }
                    else
                    {
                        bln_isDTC = false;
                        int_NumberCodes = 0;
                        _list_errors_code.Add("Erreur");
                        return false;
                    }

                }

                // Pairs start after the count byte; because the length is odd, bps + 1 always
                // stays in range.
                for (int bps = 1; bps < tab_ISO_Tableau_Bytes.Length; bps = bps + 2)
                {
                    if ((tab_ISO_Tableau_Bytes[bps] != 0) | (tab_ISO_Tableau_Bytes[bps + 1] != 0))
                    {
                        _list_errors_code.Add(method_resultat_decomposition_name_error(tab_ISO_Tableau_Bytes[bps], tab_ISO_Tableau_Bytes[bps + 1]));
                    }
                }

                //verification de la concordance reception nombre d octets
                if (_list_errors_code.Count == difference)
                {
                    bln_isDTC = true;
                    int_NumberCodes = _list_errors_code.Count;
                    return true;
                }
                else
                {
                    // When the decoded count differs from the announced one, the reply is still
                    // accepted, but bln_isDTC comes back false.
                    bln_isDTC = false;
                    int_NumberCodes = _list_errors_code.Count;
                    return true;
                }
            }
        }

        /// <summary>
        /// Builds a code from two bytes. Bits 7-6 of encode1 select the letter, and the low 6 bits
        /// plus encode2 follow in hex, each zero-padded to two digits. Example: 0x12, 0x34 gives "P" + "12" +
        /// "34" = "P1234".
        /// </summary>
        string method_resultat_decomposition_name_error(int encode1, int encode2)
        {
            /////////////////////////////////////
            //16 Bit DTC Encoding
            //DTC Bit encoding
            //Byte 1 of 2    Byte 2 of 2    Byte 3 of 4    Byte 4 of 4
            //7 6 5 4 3 2 1 0   7 6 5 4 3 2 1 0   7 6 5 4 3 2 1 0   7 6 5 4 3 2 1 0
            //DTC Type Most Significant Digit   2nd char   3rd character   4th character

            int int_Alphnum_Value, int_Remaining_Byte1;
            string str_Return_DTC = string.Empty;

            // récupère les 2 premiers bits de encode 1
            int_Alphnum_Value = (encode1 & 0xC0) >> 6;

            // encode1 & 0xC0 shifted right by 6 is always 0 to 3, so exactly one of the four cases
            // applies.
            switch (int_Alphnum_Value)
            {
                case 0x0:
                    str_Return_DTC += "P"; // Powertrain
                    break;
                case 0x1:
                    str_Return_DTC += "C"; // Chassis
                    break;
                case 0x2:
                    str_Return_DTC += "B"; // Body
                    break;
                case 0x3:
                    str_Return_DTC += "U"; // Network
                    break;
            }

            // recupère les 6 prochains bits 
            int_Remaining_Byte1 = encode1 & 0x3F;

            // "X2" writes uppercase hex with at least two digits, e.g. 0x0A becomes "0A".
            str_Return_DTC += int_Remaining_Byte1.ToString(@"X2");
            str_Return_DTC += encode2.ToString(@"X2");
            if (str_Return_DTC == ("0000")) { str_Return_DTC = "No err"; }
            return str_Return_DTC;
        }

        /// <summary>
        /// Returns true when the second character of the code is a nonzero decimal digit, e.g.
        /// "P1234" gives true and "P0123" gives false. A character Convert.ToByte cannot parse, or
        /// a string shorter than two characters, lands in the catch and gives false. The caller
        /// uses this to send codes whose second character is not 0 to the brand-specific table.
        /// </summary>
        bool method_suppression_e0(string Valeur)
        {
            try
            {
                return (Convert.ToByte((Valeur.Substring(1, 1))) != 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the two description boxes for the entry currently selected in listBoxDTC.
        /// </summary>
        void Methodes_Affichage_description()
        {
            // Clearing the list raises SelectionChanged with nothing selected, so this return
            // keeps that case from reading SelectedItem.
            if (this.listBoxDTC.SelectedIndex == -1)
            {
                return;
            }

            string dtcCode = this.listBoxDTC.SelectedItem.ToString();

            // Placeholder entries get fixed "not found" text without a query.
            if ((string.Empty == dtcCode) | (dtcCode == "No err") | (dtcCode == "0000"))
            {
                this.textBoxDescriptionDefautFrancais.Text = "Non trouvée";
                this.textBoxDescriptionDefautAnglais.Text = "Not found";
                return;
            }

            // Entries produced by a failed parse also skip the database.
            if (dtcCode == "Erreur")
            {
                this.textBoxDescriptionDefautFrancais.Text = "Enregistré";
                this.textBoxDescriptionDefautAnglais.Text = "Enregistré";
                return;
            }

            // The key is 1 if the code's second character is nonzero, plus 2 if no car brand is
            // known. Keys 0 and 2 search the generic "dtc" table, and 1 searches the brand's
            // table. Key 3 first opens the manufacturer dialog, then searches the brand's table.
            // Example: "P1234" with no brand gives 1 + 2 = 3.
            switch (((1 * Convert.ToInt16(method_suppression_e0(dtcCode))) + (2 * Convert.ToInt16(string.IsNullOrEmpty(HS_OBD.vehicule.str_car_brand)))))
            {
                case 0:
                    this.methodes_recherche_base_de_donnee("dtc", dtcCode);
                    break;
                case 1:
                    L_vehicule.Content = ("Véhicule : " + HS_OBD.vehicule.str_car_brand);
                    this.methodes_recherche_base_de_donnee(HS_OBD.vehicule.str_car_brand_to_table, dtcCode);
                    break;
                case 2:
                    this.methodes_recherche_base_de_donnee("dtc", dtcCode);
                    break;
                case 3:
                    Dialog_Choix_Constructeur dialog = new Dialog_Choix_Constructeur();
                    // ShowDialog blocks until the dialog closes; the brand fields are read only
                    // after that.
                    dialog.ShowDialog();

                    L_vehicule.Content = ("Véhicule : " + HS_OBD.vehicule.str_car_brand);
                    this.methodes_recherche_base_de_donnee(HS_OBD.vehicule.str_car_brand_to_table, dtcCode);
                    break;
            }
        }

        void methodes_recherche_base_de_donnee(string chaineDeRecherche1, string chaineDeRecherche2)
        {
            HS_OBD.cmd_SQLiteCommand = new SQLiteCommand();
            HS_OBD.cmd_SQLiteCommand.CommandText = "SELECT * FROM " + chaineDeRecherche1
                + " WHERE " + HS_OBD.FieldName_Code + "=@code";
            HS_OBD.cmd_SQLiteCommand.Parameters.AddWithValue("@code", chaineDeRecherche2);
            HS_OBD.cmd_SQLiteCommand.Connection = HS_OBD.conn;
            HS_OBD.reader = HS_OBD.cmd_SQLiteCommand.ExecuteReader();
            // Only the first matching row is read.
            if (HS_OBD.reader.Read())
            {
                if (!italian_forced)
                {
                    this.textBoxDescriptionDefautFrancais.Text = HS_OBD.reader.GetString(HS_OBD.reader.GetOrdinal(HS_OBD.FieldName_Trad_French));
                    this.textBoxDescriptionDefautAnglais.Text = HS_OBD.reader.GetString(HS_OBD.reader.GetOrdinal(HS_OBD.FieldName_Description));
                }
                else
                {
                    this.textBoxDescriptionDefautFrancais.Text = HS_OBD.reader.GetString(HS_OBD.reader.GetOrdinal(HS_OBD.FieldName_Desc_Italian));
                    this.textBoxDescriptionDefautAnglais.Text = HS_OBD.reader.GetString(HS_OBD.reader.GetOrdinal(HS_OBD.FieldName_Desc_English));
                }
            }
            else
            {
                // When no row is found, the first box gets a not-found message in French or
                // Italian, matching italian_forced, and the second box is emptied.
                if (!italian_forced)
                {
                    this.textBoxDescriptionDefautFrancais.Text = "Non trouvé";
                    this.textBoxDescriptionDefautAnglais.Text = string.Empty;
                }
                else
                {
                    this.textBoxDescriptionDefautFrancais.Text = "Non trovato";
                    this.textBoxDescriptionDefautAnglais.Text = string.Empty;
                }
            }
            // The reader is held in HS_OBD, so it is closed here once the row has been read.
            HS_OBD.reader.Close();
        }

        /// <summary>
        /// Reassembles a multi-frame reply for the CAN protocols. The first line must be three
        /// characters, the last two giving the total byte count n in hex. The first frame carries 6
        /// bytes and each later frame 7, so the frame count is 1 + ceiling((n - 6) / 7). Each
        /// following line must begin with its index and HS_OBD.Separateur_Trame; the bodies are
        /// joined and cut to n tokens. The fixed error texts returned on failure do not start with
        /// "47", so the data parse rejects them.
        /// </summary>
        string resultat_Lecture_OBD_ISO()
        {
            string strReturnValue = string.Empty;
            string stringResult = string.Empty;

            stringResult = HS_OBD.dll_command.Bytes_To_Hex_String();
            HS_OBD.method_debug_save("mc : " + stringResult);

            //----------------------------
            //Retire les \r et analyse chaque
            //----------------------------
            StringSplitOptions options1 = StringSplitOptions.RemoveEmptyEntries;
            char c = Convert.ToChar(13);
            char[] Separateur = new char[] { c };
            string[] listChaines = stringResult.Split(Separateur, options1); //Split la chaine en fonction du separateur "c"
            // Splitting drops empty entries, so a reply made only of carriage returns yields no
            // lines.
            if (listChaines.Length == 0)
            {
                strReturnValue = "Erreur";
                return strReturnValue;
            }

            string chaineEnCour;
            for (int i = 0; i < listChaines.Length; i++)
            {
                chaineEnCour = string.Empty;
                chaineEnCour = listChaines[i].Replace('\r', ' '); // retire le\r et le " "
                chaineEnCour = chaineEnCour.Trim();
                // Each line is trimmed in place, so the length and prefix checks below see no
                // padding.
                listChaines[i] = chaineEnCour;
            }

            //---------------------------------------------------------
            //Analyse le premier element et extrait le nombre de trame
            //---------------------------------------------------------
            if (listChaines[0].Length != 3)
            {
                // A first line that is not exactly three characters is handed back unchanged for
                // the data parser to judge.
                return listChaines[0]; // evite le crash
            }

            int intLenght = 0; // nb de byte
            try
            {
                // Characters 1-2 of the header line give the byte count; character 0 is not used.
                intLenght = HS_OBD.ConvertHexByteStringToInt(listChaines[0].Substring(1, 2));
            }
            catch
            {
                strReturnValue = "L'ECU n'envoie pas de défaut";
                return strReturnValue;
            }

            //Mathode practique pour arrondir a la valeur sup si n'est pas divisible par 7
            int quoi = (intLenght - 6) / 7;
            // Worked example: n = 10 gives quoi = 4 / 7 = 0 and reste = 4, so 1 + 0 + 1 = 2
            // frames. n = 20 gives quoi = 2 and reste = 0, so 3 frames. For n below 6, integer
            // division truncates toward zero and reste is not positive, giving 1 frame.
            int reste = intLenght - 6 - (7 * quoi);

            int intNombreTrames = 1 + quoi + Convert.ToInt32(reste > 0);

            //Retourne Erreur si on a recu moins de trame que demander
            if (listChaines.Length < intNombreTrames + 1)
            {
                // The header line plus every expected frame must be present; fewer lines end the
                // read here.
                strReturnValue = "Erreur Com";
                return strReturnValue;
            }

            strReturnValue = string.Empty;
            string chaineEnCours = string.Empty;

            for (int i = 0; i < intNombreTrames; i++)
            {
                chaineEnCours = listChaines[i + 1];
                HS_OBD.method_debug_save("Liste chaine " + i.ToString() + " : " + chaineEnCours);

                // Frame i must start with i followed by the separator, e.g. frame 0 with "0" and
                // HS_OBD.Separateur_Trame. A line shorter than two characters throws, and the
                // worker's catch turns that into "Erreur lecture".
                if (chaineEnCours.Substring(0, 2) != (i.ToString() + HS_OBD.Separateur_Trame))
                {
                    strReturnValue = "Erreur";
                    return strReturnValue;
                }

                // The two prefix characters are dropped, and the frame bodies are appended with no
                // separator between them.
                strReturnValue += chaineEnCours.Substring(2);
            }

            //----------------------------------------------
            //Analyse le code e rappeler sous forme Pcode
            //----------------------------------------------
            try
            {
                // Efface les espaces
                Separateur = new char[] { ' ' };
                string[] ListHexInt = strReturnValue.Split(Separateur, options1);  //Split la chaine en fonction du separateur ' '
                strReturnValue = string.Empty;
                // Only the first n tokens are kept, dropping any beyond that; too few tokens
                // throws, and the method then returns "Code ECU non interprété".
                for (int i = 0; i < intLenght; i++)
                {
                    strReturnValue = strReturnValue + ListHexInt[i] + " ";
                }
                strReturnValue = strReturnValue.Trim();
            }
            catch
            {
                strReturnValue = "Code ECU non interprété";
            }

            return strReturnValue;
        }

        private void Button_Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuPrincipal MenuPrincipal = new MenuPrincipal();
            this.NavigationService.Navigate(MenuPrincipal);
        }

        /// <summary>
        /// Also fires when the code sets SelectedIndex, so the first entry is described as soon as
        /// the list is filled.
        /// </summary>
        private void listBoxDTC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Methodes_Affichage_description();
        }

        // Force rappel si change langagge
        private void RadioButtonFR_Checked(object sender, RoutedEventArgs e)
        {
            // Checking this radio button switches lookups to the Italian and English columns and
            // redoes the lookup for the current entry.
            italian_forced = true;
            Methodes_Affichage_description();
        }

        private void radioButtonFR_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking restores the French and plain description columns and redoes the lookup.
            italian_forced = false;
            Methodes_Affichage_description();
        }

        //---------------
        // Suppression
        //---------------
        private void Button_effacage_check_best_Click(object sender, RoutedEventArgs e)
        {
            // After a notice that permanent codes cannot be erased by hand, the handler picks one
            // row of the dtc table at random. It shows that row's code as the only list entry,
            // with the warning image.
            MessageBox.Show("Défauts permanents non effaçables manuellement", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            //tirage aleatoire de defaut probable
            Random rnd = new Random();
            HS_OBD.cmd_SQLiteCommand = new SQLiteCommand();
            HS_OBD.cmd_SQLiteCommand.CommandText = "SELECT COUNT( Code ) FROM dtc";
            HS_OBD.cmd_SQLiteCommand.Connection = HS_OBD.conn;
            // The row index is floor(row count * NextDouble()), which lies between 0 and count - 1
            // because NextDouble is below 1. Example: 1000 rows and 0.4567 give index 456.
            int num_taleatoir = Convert.ToInt16(Math.Floor(Convert.ToInt32(HS_OBD.cmd_SQLiteCommand.ExecuteScalar()) * rnd.NextDouble()));

            HS_OBD.cmd_SQLiteCommand = new SQLiteCommand();
            // With index 456, "LIMIT 456,1" skips 456 rows and returns the next one.
            HS_OBD.cmd_SQLiteCommand.CommandText = "SELECT * FROM dtc LIMIT " + num_taleatoir.ToString() + ",1";
            HS_OBD.cmd_SQLiteCommand.Connection = HS_OBD.conn;
            HS_OBD.reader = HS_OBD.cmd_SQLiteCommand.ExecuteReader();
            HS_OBD.reader.Read();
            valueToSend = HS_OBD.reader.GetString(HS_OBD.reader.GetOrdinal(HS_OBD.FieldName_Code));
            HS_OBD.reader.Close();

            //changement affichage et image

            textBoxNombreDefaut.Text = "Effacage en cours";
            uri = new Uri("Pictures/hourglass.jpg", UriKind.Relative);
            bitmap = new BitmapImage(uri);
            imageHourglass.Source = bitmap;
            // The warning image loaded here also goes to imageHourglass below, because bitmap
            // still holds it at that point.
            uri = new Uri(@"Pictures/warnning48.png", UriKind.Relative);
            bitmap = new BitmapImage(uri);
            imageEcu.Source = bitmap;
            label_ecu.Content = "Avertissement MIL";

            //perform clean
            imageHourglass.Source = bitmap;
            listBoxDTC.Items.Clear();
            listBoxDTC.Items.Add(valueToSend);
            // Setting SelectedIndex raises SelectionChanged, which already runs the lookup; the
            // direct call below runs it once more.
            listBoxDTC.SelectedIndex = 0;
            Methodes_Affichage_description();
        }

        //---------
        // Recuperation
        //---------
        void Methodes_Recuperation_Permanent(object sender, DoWorkEventArgs e)
        {
            // The worker thread cannot touch WPF controls, so label updates go through
            // Dispatcher.Invoke, which waits until the UI thread has applied them.
            UpdateStatusDelegate update = new UpdateStatusDelegate(UpdateStatus);
            this.Dispatcher.Invoke(update, new object[] { L_vehicule, "Récupération ECU (1/2)" });

            list_errors_code = new List<string>();
            list_errors_code.Clear();

            // Phase 1 makes up to five status requests; the first reply that parses ends the loop.
            check_loop = 0;
            String bstr_from_obd;
            string read_command;
            do
            {
                read_command = HS_OBD.bstr_Command_Status;

                try
                {
                    // Send failures are swallowed; the attempt still reads a reply and is judged
                    // by the parse.
                    HS_OBD.dll_command.Send_Command(read_command);
                }
                catch
                {
                    // Just ignore
                }

                HS_OBD.method_debug_save("Envoi : " + read_command, true);

                // Waits 330 ms before reading the reply.
                System.Threading.Thread.Sleep(330);

                try
                {
                    bstr_from_obd = HS_OBD.method_get_one_response().rep;
                }
                catch
                {
                    // "Erreur lecture" is shorter than 17 characters, so the status parse rejects
                    // it and the attempt counts as failed.
                    bstr_from_obd = "Erreur lecture";
                }

                // After five failures, succes stays false with number_dtc at 0 and is_dtc false,
                // because every rejecting path sets them that way.
                succes = method_confirmation_permanent(bstr_from_obd, out number_dtc, out is_dtc);

                /// Affichage
                if (succes)
                {
                    HS_OBD.method_debug_save("méthode OK " + valueDTC, true);
                    HS_OBD.method_debug_save("Valeur numberof code = " + number_dtc.ToString(), true);
                    HS_OBD.method_debug_save("Valeur is_dtc = " + is_dtc.ToString(), true);
                    break;
                }
                else
                {
                    check_loop++;
                    HS_OBD.method_debug_save("méthode Err " + valueDTC, true);
                }
            } while (check_loop < 5);

            /// Deuxieme test recuperation code de defaut

            this.Dispatcher.Invoke(update, new object[] { L_vehicule, "Récupération ECU (2/2)" });

            // Phase 2 follows the same five-attempt pattern for the data command, leaving the loop
            // by break instead of by a loop condition.
            check_loop = 0;
            do
            {
                String value_obd;

                read_command = HS_OBD.bstr_Command_Data;
                try
                {
                    HS_OBD.dll_command.Send_Command(read_command);
                }
                catch
                {
                    //Nothing
                }

                HS_OBD.method_debug_save("Envoi : " + read_command, true);

                System.Threading.Thread.Sleep(330);

                try
                {
                    // For protocols 6 and 8, the worker waits another second and reads the reply
                    // as numbered frames through resultat_Lecture_OBD_ISO.
                    if ((HS_OBD.chosenProtocol == 6) || (HS_OBD.chosenProtocol == 8)) // 11-29 bits CAN
                    {
                        Thread.Sleep(1000);
                        value_obd = resultat_Lecture_OBD_ISO();
                    }
                    else
                    {
                        value_obd = HS_OBD.method_get_one_response().rep;
                    }
                    HS_OBD.method_debug_save("OBD End: " + value_obd, true);
                }
                catch
                {
                    // This text fails the "47" header check, so the attempt counts as failed.
                    value_obd = "Erreur lecture";
                    HS_OBD.method_debug_save(value_obd);
                }

                // Each failed attempt replaces list_errors_code with a one-entry "Erreur" list, so
                // the last attempt's result is what gets shown.
                defauts_ok_check = method_confirmation_permanent(value_obd, out mil_ok_check, out numberdtc_check, out list_errors_code);
                if (defauts_ok_check)
                {
                    break;
                }
                else
                {
                    check_loop++;
                    HS_OBD.method_debug_save("méthode defauts_ok_check: " + valueDTC);
                    HS_OBD.method_debug_save("valeur defauts_ok_check: " + mil_ok_check.ToString());
                    HS_OBD.method_debug_save("valeur numberdtc_check: " + numberdtc_check.ToString());
                    if (check_loop >= 5)
                    {
                        break; // end
                    }
                }
            } while (true);

            if (defauts_ok_check)
            {
                HS_OBD.method_debug_save("méthode OK " + valueDTC);
                HS_OBD.method_debug_save("valeur defauts_ok_check: " + mil_ok_check.ToString());
                HS_OBD.method_debug_save("valeur numberdtc_check: " + numberdtc_check.ToString());
            }

            this.Dispatcher.Invoke(update, new object[] { L_vehicule, "Fin de récupération ECU" });
        }

        /// <summary>
        /// Callers must pass a Label; any other control makes the cast throw InvalidCastException.
        /// </summary>
        void UpdateStatus(Control cntrl, string txt)
        {
            ((Label)cntrl).Content = txt;
        }

        /// <summary>
        /// Its signature matches UpdateStatus, so it can be passed to Dispatcher.Invoke with an
        /// object array of arguments.
        /// </summary>
        private delegate void UpdateStatusDelegate(Control cntrl, string txt);

        //---------
        // Affichage
        //---------
        void Affichage_DTC_Permanent(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enables the scan button now that the worker has ended.
            Button_permanent.IsEnabled = true;

            // When the status phase failed, the count box and MIL image keep whatever they showed
            // before.
            if (succes)
            {
                textBoxNombreDefaut.Text = number_dtc.ToString();
                if (is_dtc)
                {
                    uri = new Uri(@"Pictures/warnning48.png", UriKind.Relative);
                    bitmap = new BitmapImage(uri);
                    imageEcu.Source = bitmap;
                    label_ecu.Content = "Avertissement MIL";
                }
                else
                {
                    uri = new Uri(@"Pictures/no_warnning48.png", UriKind.Relative);
                    bitmap = new BitmapImage(uri);
                    imageEcu.Source = bitmap;
                    label_ecu.Content = "Pas d'avertissement MIL";
                }
            }

            //affichage errors codes
            int i = 1;
            // An empty list, as from an all-zero even payload, is shown as "No err".
            if (list_errors_code.Count > 0)
            {
                foreach (string Value in list_errors_code) // Display errors in table
                {
                    listBoxDTC.Items.Add(Value);

                    HS_OBD.method_debug_save("Error lecture " + i.ToString() + HS_OBD.Separateur_Trame + Value);
                    i++;
                }
            }
            else
            {
                HS_OBD.method_debug_save("No err");
                listBoxDTC.Items.Add("No err");
            }

            // Selecting the first entry triggers the description lookup through SelectionChanged.
            listBoxDTC.SelectedIndex = 0;

            // In the key, 4 means MIL off, 2 means a status count above zero, and 1 means the
            // listed count differs from it. Keys 2 (MIL on, codes, counts agree) and 4 (MIL off,
            // none, agree) are only logged and set the hourglass image. Keys 0, 1, 3, 5, 6 and 7
            // show a message box. Example: MIL on, status count 2 and two listed codes give 0 + 2
            // + 0 = 2. A failed status phase leaves MIL off and count 0, so the key is 4 or 5.
            switch ((4 * Convert.ToInt16(!is_dtc)) + (2 * Convert.ToInt16(number_dtc > 0)) + (1 * Convert.ToInt16(!(numberdtc_check == number_dtc))))
            {
                case 0:
                    MessageBox.Show("V. BUG Erreur lecture double nuance no14229", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG Erreur lecture double nuance no14229");
                    break;
                case 1:
                    MessageBox.Show("V. BUG Erreur lecture positif follow negatif", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG Erreur lecture positif follow negatif");
                    break;
                case 2:
                    HS_OBD.method_debug_save("V. Aucun défaut");
                    uri = new Uri("Pictures/hourglass.jpg", UriKind.Relative);
                    bitmap = new BitmapImage(uri);
                    imageHourglass.Source = bitmap;
                    break;
                case 3:
                    MessageBox.Show("V. BUG MIL 0 pourtant defaut", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG MIL 0 pourtant defaut");
                    break;
                case 4:
                    HS_OBD.method_debug_save("V. MIL On et Pas defaut");
                    uri = new Uri("Pictures/hourglass.jpg", UriKind.Relative);
                    bitmap = new BitmapImage(uri);
                    imageHourglass.Source = bitmap;
                    break;
                case 5:
                    MessageBox.Show("V. BUG MIL On pourtant defaut mais compte pas", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG MIL On pourtant defaut mais compte pas");
                    break;
                case 6:
                    MessageBox.Show("V. BUG Anomalie MIL Off dont defaut,compte", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG Anomalie MIL Off dont defaut,compte");
                    break;
                case 7:
                    MessageBox.Show("V. BUG Anomalie MIL Off dont defaut", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    HS_OBD.method_debug_save("V. BUG Anomalie MIL Off dont defaut MIL Off");
                    break;
                default:
                    HS_OBD.method_debug_save("V. BUG pasdequi");
                    break;
            }
        }
    }
}
