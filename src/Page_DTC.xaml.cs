/*
 * Reads fault codes over one of three links (the CAN USB adapter, the J2534 device or the serial
 * port), decodes the replies and shows each code with its description from the SQLite database.
 * Lecture_DTC resets the page and starts a BackgroundWorker. The DoWork overload of ReadDTC sends
 * two requests, retrying each up to five times, and leaves the parsed results in the gl_ fields.
 * The RunWorkerCompleted overload then runs on the UI thread: it looks up descriptions, fills the
 * code list and the report item, and sets the status pictures. It also picks a closing message
 * from a three-bit value. Selection changes and the permanent-code toggle redraw the two text
 * boxes from the cached descriptions through RefreshDTC.
 */
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Page_DTC.xaml
    /// </summary>
    public sealed partial class Page_DTC : Page
    {
        #region Members

        /// <summary>
        /// A new worker is created on every Lecture_DTC call, with both ReadDTC overloads attached
        /// to it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgw_Worker;
        /// <summary>
        /// Result of parsing the first request's reply in the worker; the completion handler shows
        /// the count and MIL picture only when it is true.
        /// </summary>
        private bool gl_valid_reponse;
        /// <summary>
        /// Result of parsing the second request's reply; it decides between the "no permanent code"
        /// and "not tested" outcomes when no descriptions were built.
        /// </summary>
        private bool gl_valid_reponse_perm;
        /// <summary>
        /// Picks the column pair that RefreshDTC and Affiche_Description_DTC show: false shows
        /// Ref/Description, true shows Ref_permanent/Desc_permanent.
        /// </summary>
        private bool gl_perm_mode;
        /// <summary>
        /// Scratch fields reused for every picture change; each assignment replaces the previous
        /// URI and bitmap.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage gl_bmp_source;
        private System.Uri gl_uri_source;

        /// <summary>
        /// Code count and MIL flag taken from the first reply; a failed parse leaves them at 0 and
        /// false, and both feed the closing status value.
        /// </summary>
        private int gl_DTC_count;
        private bool gl_MIL_on;

        /// <summary>
        /// Count and flag from the second reply, written through out parameters of
        /// Analyse_Reponse_4309_DTC on every retry, so they hold the last attempt's values.
        /// </summary>
        private int gl_DTC_perm_count;
        private bool gl_perm_status;

        /// <summary>
        /// The last reply as cleaned by whichever parser ran most recently; after a successful
        /// second parse it no longer starts with "43".
        /// </summary>
        private string gl_raw_response;
        /// <summary>
        /// Codes produced by the second reply; on a failed parse it holds a single placeholder text
        /// instead of codes.
        /// </summary>
        private System.Collections.Generic.List<string> gl_DTC_list;

        /// <summary>
        /// Holds the "Descr" value read by the debug button, which is then treated as a code.
        /// </summary>
        private string gl_VIN;
        /// <summary>
        /// Retry counter shared by both request loops; it is reset to 0 before each loop.
        /// </summary>
        private int gl_nb_try;
        /// <summary>
        /// Report entry built during one read; BtnAbandon_click appends it to the global report,
        /// and later steps add text or a table to it.
        /// </summary>
        private ReportItem objet_report;
        /// <summary>
        /// Descriptions cached per code so RefreshDTC can switch columns without querying the
        /// database again.
        /// </summary>
        private System.Collections.Generic.List<DocumentProperties> DTC_description_list;

        #endregion

        #region Initialisation

        public Page_DTC()
        {
            InitializeComponent();
            return;
        }

        #endregion

        #region Methode lecture

        /// <summary>
        /// Starts a read: it resets the description cache, list, log and report, then stops the
        /// active link before starting the worker that sends the requests.
        /// </summary>
        private void Lecture_DTC(object sender, System.Windows.RoutedEventArgs e)
        {
            DTC_description_list = new System.Collections.Generic.List<DocumentProperties>();

            //I clean the navigation stack
            while (this.NavigationService.CanGoBack)
            {
                // Emptying the back stack means the Back button of the navigation frame cannot
                // return to an earlier page after a read has begun.
                this.NavigationService.RemoveBackEntry();
            }

            // The list is emptied here only; the completion handler adds entries without clearing,
            // so a read must start through this method.
            CodeList.Items.Clear();

            Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_read_DTC"), false);
            Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_started"), false);
            Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_read_DTC"), false);

            // The report title is the error text from the start; only the list of objects is
            // filled later.
            objet_report = new ReportItem();
            objet_report.Titre = Localizer.Get_string("Content_value_ERROR");
            objet_report.ListeDesObjets = new System.Collections.Generic.List<object>();

            try
            {
                // The link is stopped before the worker starts so the worker begins from a stopped
                // channel or a closed serial connection.
                switch (Variables_globales.global_interface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        CanAdapter.CANUSB_StopCAN_Channel(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, CanAdapter.CanalUSBInstance);

                        break;

                    // J2534 is stopped, its channel opened and stopped again. The completion
                    // handler later stops, disconnects and stops it again.
                    case Variables_globales.Interface.GODIAG_J2534:
                        Variables_globales.stopcomJ2534();
                        Variables_globales.initializeJ2534();
                        Variables_globales.stopcomJ2534();

                        break;

                    default:
                        Variables_globales.global_serialport.Close_Connection();

                        break;
                }
            }
            catch
            {
                // Any failure while stopping is logged as no open port, and the worker is still
                // started.
                Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("valuer_msg_no_port_ouvert"), false);
            }

            // Both events use methods named ReadDTC; the compiler picks the overload whose
            // parameter type matches each delegate, DoWorkEventArgs for DoWork and
            // RunWorkerCompletedEventArgs for RunWorkerCompleted.
            this.bgw_Worker = new System.ComponentModel.BackgroundWorker();
            this.bgw_Worker.DoWork += this.ReadDTC;
            this.bgw_Worker.RunWorkerCompleted += this.ReadDTC;
            this.bgw_Worker.RunWorkerAsync();

            return;
        }

        /// <summary>
        /// Parses the reply to the first request: after cleaning, it must begin with "41 01" and
        /// carry a data byte at offset 6, whose bit 7 gives the MIL flag and whose lower seven bits
        /// give the code count.
        /// </summary>
        private bool Analyse_Reponse_Lecture_DTC(string reponse, out int nb_DTC, out bool MIL_on)
        {
            // Carriage returns and prompt characters become spaces so Trim removes them at both
            // ends; the cleaned text is kept for logging even when it is rejected.
            reponse = reponse.Replace('\r', ' ');
            reponse = reponse.Replace('>', ' ');
            reponse = reponse.Trim();
            gl_raw_response = reponse;

            if (reponse == string.Empty)
            {
                nb_DTC = 0;
                MIL_on = false;

                return false;
            }

            int longueur_pci = 4;
            // 5 + 3 * 4 = 17 is the length of "41 01" followed by four space-separated two-digit
            // bytes. Shorter replies are rejected before Substring(6, 2) could run past the end.
            long longueur_mini = 5 + (3 * longueur_pci);

            if (reponse.Length < longueur_mini)
            {
                nb_DTC = 0;
                MIL_on = false;

                return false;
            }

            // The first five characters must be exactly "41 01"; any other prefix, including an
            // error text from the reader, returns false with zero count.
            string positive_response = reponse.Substring(0, 5);

            if (positive_response != "41 01")
            {
                nb_DTC = 0;
                MIL_on = false;

                return false;
            }

            // Characters 6 and 7 are the first data byte after "41 01 ".
            int donneeA = Variables_globales.Convert_to_int(reponse.Substring(6, 2));

            // Masking with 0xF0 keeps bits 4 to 7, and shifting right by 7 leaves only bit 7. For
            // example, if the byte converts to 0x83 (131), 0x80 >> 7 is 1, so the MIL is on, and
            // 0x83 & 0x7F gives 3 codes.
            MIL_on = ((donneeA & 0xF0) >> 7) == 1;
            nb_DTC = donneeA & 0x7F;

            return true;
        }

        /// <summary>
        /// Parses the reply to the second request into a list of codes. An even number of bytes
        /// after "43" is read as code pairs only; an odd number is read as a count byte followed by
        /// pairs. Every failure path returns false with one "not applicable" entry in the list.
        /// </summary>
        private bool Analyse_Reponse_4309_DTC(string reponse, out bool perm_MIL_on, out int nb_Perm_DTC,
            out System.Collections.Generic.List<string> List_perm_DTC)
        {
            perm_MIL_on = false;
            nb_Perm_DTC = 0;
            // A new list is always returned, so callers never get null even on the failure paths.
            List_perm_DTC = new System.Collections.Generic.List<string>();
            List_perm_DTC.Clear();

            reponse = reponse.Replace('\r', ' ');
            reponse = reponse.Replace('>', ' ');
            reponse = reponse.Trim();
            // The cleaned reply is stored before any check so the retry loop can log what was
            // received.
            gl_raw_response = reponse;

            if (reponse == string.Empty)
            {
                perm_MIL_on = false;
                nb_Perm_DTC = 0;
                List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                return false;
            }

            int longueur_mini = 5;

            if (reponse.Length < longueur_mini)
            {
                perm_MIL_on = false;
                nb_Perm_DTC = 0;
                List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                return false;
            }

            // Only replies starting with "43" are decoded; anything shorter than five characters
            // was already rejected above.
            if (reponse.Substring(0, 2) != "43")
            {
                perm_MIL_on = false;
                nb_Perm_DTC = 0;
                List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                return false;
            }

            System.StringSplitOptions options;
            char[] _char;

            try
            {
                // The "43" prefix is removed and the remaining space-separated tokens are
                // converted one by one; a token that Convert_to_int cannot read throws and lands
                // in the catch below.
                gl_raw_response = reponse.Remove(0, 2);
                gl_raw_response = gl_raw_response.Trim();

                options = System.StringSplitOptions.RemoveEmptyEntries;
                _char = new char[] { ' ' };

                string[] stringElero = gl_raw_response.Split(_char, options);

                int n = 0;
                int[] tableau_reponse = new int[stringElero.Length];

                foreach (string item in stringElero)
                {
                    tableau_reponse[n] = Variables_globales.Convert_to_int(item);
                    n++;
                }

                // An even token count means there is no leading count byte. For example, "43 01 33
                // 00 00" leaves 01 33 00 00, so (01,33) becomes P0133 if Convert_to_int reads hex,
                // and the all-zero pair is skipped as padding.
                if ((System.Convert.ToDouble(tableau_reponse.Length) % 2) == 0)
                {
                    // Only an empty token array reaches this check, since any even count above
                    // zero is at least 2.
                    if (tableau_reponse.Length < 2)
                    {
                        perm_MIL_on = false;
                        nb_Perm_DTC = 0;
                        List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                        return false;
                    }

                    for (int ind = 0; ind < tableau_reponse.Length; ind += 2)
                    {
                        // A pair is skipped only when both bytes are zero; the non-short-circuit |
                        // evaluates both sides, which is harmless here.
                        if ((tableau_reponse[ind] != 0 | tableau_reponse[ind + 1] != 0))
                        {
                            List_perm_DTC.Add(Formatage(tableau_reponse[ind], tableau_reponse[ind + 1]));
                        }
                    }

                    // In the even case the flag is set to true whenever decoding succeeds,
                    // whatever the number of codes found.
                    perm_MIL_on = true;
                    nb_Perm_DTC = List_perm_DTC.Count;

                    return true;
                }


                // With an odd token count the first value is read as the expected number of codes.
                int MIL_state = tableau_reponse[0];

                // A single token means there are no pairs: a value of 0 is a valid reply with no
                // permanent code, while any other value is treated as not applicable.
                if (tableau_reponse.Length < 3)
                {
                    if (MIL_state == 0)
                    {
                        perm_MIL_on = true;
                        nb_Perm_DTC = 0;
                        List_perm_DTC.Add(Localizer.Get_string("value_info_no_id_perm_dtc"));

                        return true;
                    }

                    perm_MIL_on = false;
                    nb_Perm_DTC = 0;
                    List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                    return false;
                }

                // Pairs start at index 1. For an odd length L the last pair is (L-2, L-1), so ind
                // + 1 stays in range; with 5 tokens the pairs are (1,2) and (3,4).
                for (int ind = 1; ind < tableau_reponse.Length; ind += 2)
                {
                    if ((tableau_reponse[ind] != 0 | tableau_reponse[ind + 1] != 0))
                    {
                        List_perm_DTC.Add(Formatage(tableau_reponse[ind], tableau_reponse[ind + 1]));
                    }
                }

                // For example, "43 02 01 33 02 21" gives the count 2 and the codes P0133 and
                // P0221; because two codes match the count, the flag is true. A mismatch still
                // returns true but with the flag false.
                if (List_perm_DTC.Count == MIL_state)
                {
                    perm_MIL_on = true;
                    nb_Perm_DTC = List_perm_DTC.Count;

                    return true;
                }

                perm_MIL_on = false;
                nb_Perm_DTC = List_perm_DTC.Count;

                return true;
            }
            catch
            {
                // Conversion or indexing errors end here; the reply counts as invalid so the
                // worker retries it.
                perm_MIL_on = false;
                nb_Perm_DTC = 0;
                List_perm_DTC.Add(Localizer.Get_string("value_info_id_not_applicable"));

                return false;
            }
        }

        /// <summary>
        /// Builds a code from two bytes: the top two bits of the first byte pick the localized
        /// letter, and the rest is written as two two-digit hex values: 0x01, 0x33 gives P0133.
        /// </summary>
        private string Formatage(int octet1, int octet2)
        {
            int val = 0;
            string code = string.Empty;

            // Bits 7 and 6 of the first byte select one of four letters, so every value from 0 to
            // 3 has a case. For example, 0x41 gives 1, the C letter, and the remaining 0x01 with
            // 0x23 produces C0123.
            val = (octet1 & 0xC0) >> 6;

            switch (val)
            {
                case 0:
                    code += Localizer.Get_string("value_info_P");

                    break;

                case 1:
                    code += Localizer.Get_string("value_info_C");

                    break;

                case 2:
                    code += Localizer.Get_string("value_info_B");

                    break;

                case 3:
                    code += Localizer.Get_string("value_info_U");

                    break;
            }

            // The low six bits and the whole second byte are each written as two uppercase hex
            // digits; a second byte above 0xFF would print more than two digits.
            val = octet1 & 0x3F;
            code += val.ToString("X2");
            code += octet2.ToString("X2");

            // A code whose text equals the localized "no request" string is swapped for the "no
            // permanent code" text, which the completion handler then leaves out of the
            // description lookup.
            if (code == Localizer.Get_string("value_info_id_no_request"))
            {
                code = Localizer.Get_string("value_info_no_id_perm_dtc");
            }

            return code;
        }

        /// <summary>
        /// Decides from the letter and the first digit which description table a code is sent to;
        /// any malformed code returns false.
        /// </summary>
        private bool Is_DTC(string code)
        {
            try
            {
                // A code shorter than two characters, or a second character that is not a digit,
                // makes Substring or ToByte throw, and the method returns false.
                char lettre = System.Convert.ToChar(code.Substring(0, 1));
                byte premier_chiffre = System.Convert.ToByte(code.Substring(1, 1));

                switch (lettre)
                {
                    case 'B':
                        return premier_chiffre != 0;
                    case 'C':
                        return premier_chiffre != 0;
                    case 'P':
                        // For P only the first digit 1 returns true; for B, C and U any nonzero
                        // first digit does. For example, P0133 is false and P1234 is true.
                        return premier_chiffre == 1;
                    case 'U':
                        return premier_chiffre != 0;
                }

                // Letters outside the four cases follow the same nonzero-digit rule as B, C and U.
                return premier_chiffre != 0;
            }
            catch
            {
                // Do nothing
            }

            return false;
        }

        /// <summary>
        /// Chooses the table for a code and returns its description. The switch value is Is_DTC as
        /// 0 or 1 plus 2 when Property_DTC.Constructeur_ref is null or empty, giving four cases.
        /// </summary>
        private DocumentProperties Get_DTC_Description(string dtc)
        {
            DocumentProperties temp_description = new DocumentProperties();

            // For example, P1234 with an empty Constructeur_ref gives 1 + 2 = 3, so the selection
            // dialog opens first. P0133 with a reference set gives 0 and uses the table named by
            // value_info_DTC_def.
            switch ((System.Convert.ToInt16(Is_DTC(dtc)) +
                    (2 * System.Convert.ToInt16(string.IsNullOrEmpty(Variables_globales.Property_DTC.Constructeur_ref)))))
            {
                case 0:
                    temp_description = Get_DTC_Description(Localizer.Get_string("value_info_DTC_def"), dtc);

                    break;

                case 1:
                    temp_description = Get_DTC_Description(Variables_globales.Property_DTC.Name_bdd, dtc);

                    break;

                case 2:
                    temp_description = Get_DTC_Description(Localizer.Get_string("value_info_DTC_def"), dtc);

                    break;

                case 3:
                    // The dialog blocks until it closes; Name_bdd is read only afterwards, so a
                    // choice made in the dialog can affect the lookup.
                    Dialog_Choix_Constructeur dialog = new Dialog_Choix_Constructeur();
                    bool is_ok = dialog.ShowDialog().Value;
                    temp_description = Get_DTC_Description(Variables_globales.Property_DTC.Name_bdd, dtc);

                    break;
            }

            return temp_description;
        }

        /// <summary>
        /// Every change of the selected list item redraws the two description boxes.
        /// </summary>
        private void LstDTC_list_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.RefreshDTC();

            return;
        }

        /// <summary>
        /// Shows the cached description of the selected item. It handles placeholder texts first,
        /// then looks up the cache with FindIndex, and picks the normal or permanent columns from
        /// gl_perm_mode.
        /// </summary>
        private void RefreshDTC()
        {
            SelectionState result = new SelectionState();

            // No selection, for example while the list is being cleared, leaves the boxes
            // unchanged.
            if (CodeList.SelectedIndex == -1)
            {
                return;
            }

            // SelectedText is set before FindIndex runs, because result.Find is the predicate
            // applied to each cached entry.
            result.SelectedText = CodeList.SelectedItem.ToString();

            // Empty, "no permanent code" and "no request" entries are not codes, so fixed texts
            // are shown instead of a lookup.
            if (result.SelectedText == string.Empty
                | result.SelectedText == Localizer.Get_string("value_info_no_id_perm_dtc")
                | result.SelectedText == Localizer.Get_string("value_info_id_no_request"))
            {
                DescriptionBox.Text = Localizer.Get_string("value_info_id_not_applicable");
                DetailBox.Text = Localizer.Get_string("value_word_waiting");

                return;
            }

            // The "not applicable" entry shows the "no permanent code" text in both boxes.
            if (result.SelectedText == Localizer.Get_string("value_info_id_not_applicable"))
            {
                DescriptionBox.Text = Localizer.Get_string("value_info_no_id_perm_dtc");
                DetailBox.Text = Localizer.Get_string("value_info_no_id_perm_dtc");

                return;
            }

            // FindIndex returns the first index where the predicate is true, or -1 when none
            // matches.
            int indice = this.DTC_description_list.FindIndex(result.Find);

            if (indice < 0)
            {
                DescriptionBox.Text = Localizer.Get_string("value_info_no_id_DTC");
                DetailBox.Text = Localizer.Get_string("value_info_no_id_DTC");

                return;
            }

            // The toggle handlers change gl_perm_mode and call this method, so switching modes
            // only swaps the columns shown from the same cached entry.
            if (!this.gl_perm_mode)
            {
                DescriptionBox.Text = this.DTC_description_list[indice].Get_reference();
                DetailBox.Text = this.DTC_description_list[indice].Get_description();
            }
            else
            {
                DescriptionBox.Text = this.DTC_description_list[indice].Get_ref_permanent();
                DetailBox.Text = this.DTC_description_list[indice].Get_desc_permanent();
            }
        }

        /// <summary>
        /// Queries one row from the named table by Code and copies its four text columns into a new
        /// entry. It uses the shared Variables_globales command, reader and connection, so it must
        /// not run while another reader from them is open.
        /// </summary>
        private DocumentProperties Get_DTC_Description(string nom_table, string code)
        {
            DocumentProperties _description = new DocumentProperties();
            // The code is stored first, so every returned entry keeps it even when the lookup
            // fails.
            _description.Set_DTC(code);

            try
            {
                Variables_globales.olecmd = new System.Data.SQLite.SQLiteCommand();
                // The table name cannot be a parameter, so it is bracket-quoted with any ] doubled
                // and null treated as empty; the code itself is passed as the @code parameter.
                Variables_globales.olecmd.CommandText =
                    "SELECT * FROM [" + (nom_table ?? string.Empty).Replace("]", "]]") + "] WHERE Code = @code LIMIT 1";
                Variables_globales.olecmd.Parameters.AddWithValue("@code", code);
                Variables_globales.olecmd.Connection = Variables_globales.sqliteconnection;
                Variables_globales.olereader = Variables_globales.olecmd.ExecuteReader();

                // LIMIT 1 means at most one row is read; with no row, the fallback texts below are
                // used and the description fields stay empty.
                if (Variables_globales.olereader.Read())
                {
                    _description.Set_reference(Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Ref")));
                    _description.Set_description(Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Description")));
                    _description.Set_ref_permanent(Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Ref_permanent")));
                    _description.Set_desc_permanent(Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Desc_permanent")));
                }
                else
                {
                    _description.Set_reference(Localizer.Get_string("value_info_id_ref_not_found"));
                    _description.Set_description(string.Empty);
                    _description.Set_ref_permanent(Localizer.Get_string("value_info_no_help_document"));
                    _description.Set_desc_permanent(string.Empty);
                }

                Variables_globales.olereader.Close();
            }
            catch
            {
                // Any exception, such as a missing table or a missing column for GetOrdinal, fills
                // all four fields with the same "not found" text.
                _description.Set_reference(Localizer.Get_string("value_info_id_ref_not_find"));
                _description.Set_description(Localizer.Get_string("value_info_id_ref_not_find"));
                _description.Set_ref_permanent(Localizer.Get_string("value_info_id_ref_not_find"));
                _description.Set_desc_permanent(Localizer.Get_string("value_info_id_ref_not_find"));
            }

            return _description;
        }

        /// <summary>
        /// Queries like Get_DTC_Description but writes straight into the two text boxes for the
        /// current mode, without a try block, so database errors propagate to the caller.
        /// </summary>
        private void Affiche_Description_DTC(string nom_table, string code)
        {
            Variables_globales.olecmd = new System.Data.SQLite.SQLiteCommand();
            Variables_globales.olecmd.CommandText =
                "SELECT * FROM [" + (nom_table ?? string.Empty).Replace("]", "]]") + "] WHERE Code = @code LIMIT 1";
            Variables_globales.olecmd.Parameters.AddWithValue("@code", code);
            Variables_globales.olecmd.Connection = Variables_globales.sqliteconnection;
            Variables_globales.olereader = Variables_globales.olecmd.ExecuteReader();

            // For a found row only the column pair for the current mode is read; a missing row
            // shows one of two texts depending on the mode.
            if (Variables_globales.olereader.Read())
            {
                if (!this.gl_perm_mode)
                {
                    DescriptionBox.Text = Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Ref"));
                    DetailBox.Text = Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Description"));
                }
                else
                {
                    DescriptionBox.Text = Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Ref_permanent"));
                    DetailBox.Text = Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Desc_permanent"));
                }
            }
            else if (!this.gl_perm_mode)
            {
                DescriptionBox.Text = Localizer.Get_string("value_info_id_not_found");
                DetailBox.Text = string.Empty;
            }
            else
            {
                DescriptionBox.Text = Localizer.Get_string("value_info_no_help_document");
                DetailBox.Text = string.Empty;
            }

            Variables_globales.olereader.Close();
        }

        /// <summary>
        /// Reads the identification reply from the serial port and rebuilds its data bytes as one
        /// dash-separated string, or returns a localized message at the first check that fails.
        /// </summary>
        private string Lecture_VIN()
        {
            string chaine_retour = string.Empty;
            string tempon = string.Empty;

            chaine_retour = Variables_globales.global_serialport.Read_VIN();

            Variables_globales.Ajouter_Texte_message2("Retour lecture VIN : " + chaine_retour, true);

            System.StringSplitOptions options = System.StringSplitOptions.RemoveEmptyEntries;
            char _char = System.Convert.ToChar(13);
            char[] _char13 = new char[] { _char };

            // The reply is split at carriage returns with empty parts dropped, so each element is
            // one received line.
            string[] stringElero = chaine_retour.Split(_char13, options);

            if (stringElero.Length == 0)
            {
                chaine_retour = Localizer.Get_string("value_info_no_vin_response");
                return chaine_retour;
            }

            for (int nb_tram = 0; nb_tram < stringElero.Length; nb_tram++)
            {
                tempon = string.Empty;
                tempon = stringElero[nb_tram].Replace('\r', ' ');
                tempon = tempon.Trim();
                stringElero[nb_tram] = tempon;
            }

            // The first line must be three characters long, its last two giving the byte count;
            // any other first line is returned unchanged.
            if (stringElero[0].Length != 3)
            {
                return stringElero[0];
            }

            int nombre_donnees = 0;

            try
            {
                // If the two characters cannot be converted, the method stops with the "no VIN
                // identifiable" text.
                nombre_donnees = Variables_globales.Convert_to_int(stringElero[0].Substring((stringElero[0].Length - 2), 2));
            }
            catch
            {
                chaine_retour = Localizer.Get_string("value_info_no_vin_identifiable");
                return chaine_retour;
            }

            // The first frame is counted as holding 6 bytes and each later frame 7. For example,
            // 20 bytes give (20-6)/7 = 2 with remainder 0, so 3 frames. With 3 bytes, -3/7
            // truncates to 0 and the remainder -3 adds nothing, so 1 frame.
            int divint = (nombre_donnees - 6) / 7;
            int divrest = nombre_donnees - 6 - (7 * divint);

            int nombre_trame_necessaire = 1 + divint + (System.Convert.ToInt32(divrest > 0));

            // The header line plus every needed frame must be present; a count of 20 needs at
            // least 4 lines.
            if (stringElero.Length < (nombre_trame_necessaire + 1))
            {
                chaine_retour = Localizer.Get_string("value_info_no_vin_readable");
                return chaine_retour;
            }

            chaine_retour = string.Empty;

            for (int i = 0; i < nombre_trame_necessaire; i++)
            {
                tempon = stringElero[i + 1];
                Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_response_trame") + i.ToString() + ":" + tempon, true);

                // Frame i must start with the index and "F", so the first frame starts with "0F"
                // and the second with "1F"; any mismatch stops with the "message incomplete" text.
                if (tempon.Substring(0, 2) != (i.ToString() + "F"))
                {
                    chaine_retour = Localizer.Get_string("value_info_message_incomplet");
                    return chaine_retour;
                }

                // The text after the two-character prefix is appended as is, so the frames join
                // into one space-separated string.
                chaine_retour += tempon.Substring(2);
            }

            try
            {
                _char13 = new char[] { ' ' };
                // Exactly nombre_donnees tokens are joined, each followed by a dash, so the result
                // keeps a final dash, for example "49-02-". Too few tokens throw and give the VIN
                // error text.
                string[] stringbyte = chaine_retour.Split(_char13, options);

                chaine_retour = string.Empty;

                for (int i = 0; i < nombre_donnees; i++)
                {
                    chaine_retour += stringbyte[i] + "-";
                }

                chaine_retour = chaine_retour.Trim();
            }
            catch
            {
                chaine_retour = Localizer.Get_string("value_error_VIN");
            }

            return chaine_retour;
        }

        #endregion

        #region Boutons

        /// <summary>
        /// Adds this page's report entry to the global report, then goes back to the main menu
        /// page.
        /// </summary>
        private void BtnAbandon_click(object sender, System.Windows.RoutedEventArgs e)
        {
            Variables_globales.Global_Report.ListeReportItem.Add(this.objet_report);

            MenuPrincipal page_vers = new MenuPrincipal();
            this.NavigationService.Navigate(page_vers);

            return;
        }

        /// <summary>
        /// Sends the erase command after two dialogs and resets the page to its post-erase state;
        /// the device reply is only logged and does not change what is shown.
        /// </summary>
        private void BtnClear_click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.MessageBoxResult confirmation = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_info_onboard_cleared"),
                Localizer.Get_string("value_word_confirmation"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);

            // Any answer other than OK cancels before anything is sent.
            if (confirmation != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            System.Windows.MessageBox.Show(Localizer.Get_string("value_info_check_fact_theft"),
                Localizer.Get_string("value_word_warning"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

            string reponse;

            try
            {
                // The command text comes from the localizer and goes to whichever link is active;
                // send errors are swallowed, so the page still resets.
                switch (Variables_globales.global_interface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        CanAdapter.CANUSB_Transmit(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance,
                            Localizer.Get_string("value_txt_deleting_dtc"));

                        break;

                    case Variables_globales.Interface.GODIAG_J2534:
                        Variables_globales.transmitJ2534(Localizer.Get_string("value_txt_deleting_dtc"));

                        break;

                    default:
                        Variables_globales.global_serialport.Send_Data(Localizer.Get_string
                                    ("value_txt_deleting_dtc"));

                        break;
                }
            }
            catch
            {
                // Do noting
            }

            Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_txt_deleting_dtc"), true);

            try
            {
                // The CAN adapter read waits using CAN_timeout, while J2534 and serial reads first
                // sleep 330 ms; a read failure replaces the reply with the "error received" text.
                switch (Variables_globales.global_interface)
                {
                    case Variables_globales.Interface.USBCAN_2A:
                        CanAdapter.CANUSB_Lecture(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance,
                            out reponse, Variables_globales.CAN_timeout);

                        break;

                    case Variables_globales.Interface.GODIAG_J2534:
                        System.Threading.Thread.Sleep(330);
                        reponse = Variables_globales.rxJ2534().Text;

                        break;

                    default:
                        System.Threading.Thread.Sleep(330);
                        reponse = Variables_globales.Read_Data().Text;

                        break;
                }
            }
            catch
            {
                reponse = Localizer.Get_string("value_error_received");
            }

            Variables_globales.Ajouter_Texte_message2("Retour lecture : " + reponse, true);

            // The display is reset without checking the reply: the codes box shows "no request",
            // the list is cleared, and the VIN-on and MIL-off pictures are set.
            this.MessageBox.Text = Localizer.Get_string("value_info_id_no_request");
            this.CodeList.Items.Clear();

            this.gl_uri_source = new System.Uri(Variables_globales.Picture_VIN_On);
            this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);

            this.PrimaryImage.Source = this.gl_bmp_source;

            this.gl_uri_source = new System.Uri(Variables_globales.Picture_MIL_Off);
            this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);

            this.StatusImage.Source = this.gl_bmp_source;
            this.StatusLabel.Content = Localizer.Get_string("value_info_MIL_off");

            // The single "no request" entry is selected, which RefreshDTC treats as a placeholder;
            // the boxes are set explicitly below in any case.
            _ = this.CodeList.Items.Add(Localizer.Get_string("value_info_id_no_request"));
            this.CodeList.SelectedIndex = 0;

            this.DescriptionBox.Text = Localizer.Get_string("value_info_id_not_applicable");
            this.DetailBox.Text = Localizer.Get_string("value_word_waiting");

            _ = System.Windows.MessageBox.Show
                (Localizer.Get_string("value_info_command_sent"),
                Localizer.Get_string("value_word_warning"), System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            // The report entry records that the command was sent, not whether it succeeded.
            this.objet_report.ListeDesObjets.Add(Localizer.Get_string("value_info_command_sent"));
        }

        /// <summary>
        /// Switching to permanent mode redraws the current selection from the Ref_permanent and
        /// Desc_permanent columns.
        /// </summary>
        private void ToggCheck_permanente_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.gl_perm_mode = true;
            this.RefreshDTC();

            return;
        }

        /// <summary>
        /// Switching back redraws the current selection from the Ref and Description columns.
        /// </summary>
        private void ToggCheck_permanente_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.gl_perm_mode = false;
            this.RefreshDTC();

            return;
        }
        /// <summary>
        /// Runs on each Checked event only; unchecking does nothing. The value read from the
        /// "Descr" column is looked up like a read code and shown as the single list entry.
        /// </summary>
        private void ButtonDebugDTC_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_start_read_VIN"), Localizer.Get_string("value_word_warning"),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            // The row count of table [P0600] bounds the random row id chosen below.
            System.Random gl_random = new System.Random();

            Variables_globales.olecmd = new System.Data.SQLite.SQLiteCommand();
            Variables_globales.olecmd.CommandText = "SELECT COUNT (*) FROM" + "[P0600]";
            Variables_globales.olecmd.Connection = Variables_globales.sqliteconnection;

            // The row count times a value in [0, 1) is rounded down plus 1, so j_rand falls between
            // 1 and the count. For example, 200 rows and 0.4 give 81. Counts above 32767 make the
            // conversion to Int16 throw.
            System.Int16 j_rand = System.Convert.ToInt16(1 + System.Math.Floor(
                System.Convert.ToInt32(Variables_globales.olecmd.ExecuteScalar()) *
                gl_random.NextDouble()));

            Variables_globales.olecmd = new System.Data.SQLite.SQLiteCommand();
            // The row id is a number built here, so it is concatenated into the SQL rather than
            // passed as a parameter.
            Variables_globales.olecmd.CommandText =
                "SELECT * FROM" + "[P0600] WHERE id = " + j_rand.ToString() + " LIMIT 1";
            Variables_globales.olecmd.Connection = Variables_globales.sqliteconnection;
            Variables_globales.olereader = Variables_globales.olecmd.ExecuteReader();
            _ = Variables_globales.olereader.Read();
            // The Descr column of the chosen row becomes the code shown in the list and used for
            // the description lookup.
            this.gl_VIN =
                Variables_globales.olereader.GetString(Variables_globales.olereader.GetOrdinal("Descr"));
            Variables_globales.olereader.Close();

            this.MessageBox.Text = Localizer.Get_string("value_info_virtual_mode_vin");

            this.gl_uri_source = new System.Uri(Variables_globales.Picture_VIN_Off);
            this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
            this.PrimaryImage.Source = this.gl_bmp_source;

            this.gl_uri_source = new System.Uri(Variables_globales.Picture_MIL_On);
            this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
            this.StatusImage.Source = this.gl_bmp_source;
            this.StatusLabel.Content = Localizer.Get_string("value_info_MIL_on");
            this.PrimaryImage.Source = this.gl_bmp_source;

            // The description is added to the existing cache without clearing it, while the list
            // is cleared and gets only this entry.
            this.DTC_description_list.Add(this.Get_DTC_Description(this.gl_VIN));
            this.CodeList.Items.Clear();
            this.CodeList.Items.Add(this.gl_VIN);
            this.CodeList.SelectedIndex = 0;

            // RefreshDTC is called directly so the boxes are filled from the entry just added to
            // the cache.
            this.RefreshDTC();

            return;
        }

        #endregion

        #region BGW

        /// <summary>
        /// Runs on the worker thread: it sends the first request until its reply parses (up to five
        /// tries) and then the second request the same way. It leaves every result in fields for
        /// the completion handler, and UI labels are only touched through Dispatcher.Invoke.
        /// </summary>
        private void ReadDTC(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The delegate wraps Activeimage, so each Invoke below sets the progress label's
            // content on the UI thread.
            LabelTextSetter r_autorise_zentevel = new LabelTextSetter(this.Activeimage);

            _ = this.Dispatcher.Invoke(r_autorise_zentevel, this.ProgressLabel, Localizer.Get_string("value_info_send"));

            this.gl_DTC_list = new System.Collections.Generic.List<string>();
            this.gl_DTC_list.Clear();

            // The counter restarts at 0, so each read gets its own five tries.
            this.gl_nb_try = 0;
            string reponse;

            do
            {
                string commande = Localizer.Get_string("value_txt_read_DTC");

                try
                {
                    switch (Variables_globales.global_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANUSB_Transmit(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance, commande);

                            break;

                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.transmitJ2534(commande);

                            break;

                        default:
                            Variables_globales.global_serialport.Send_Data(commande);

                            break;
                    }
                }
                catch
                {
                    // Do noting
                }

                Variables_globales.Ajouter_Texte_message2("Commande " + commande, true);
                // A fixed 330 ms wait lets the reply arrive before reading, on every link type.
                System.Threading.Thread.Sleep(330);

                try
                {
                    switch (Variables_globales.global_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANUSB_Lecture(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance,
                                out reponse, Variables_globales.CAN_timeout);

                            break;

                        case Variables_globales.Interface.GODIAG_J2534:
                            reponse = Variables_globales.rxJ2534().Text;

                            break;

                        default:
                            reponse = Variables_globales.Read_Data().Text;

                            break;
                    }
                }
                catch
                {
                    reponse = Localizer.Get_string("value_error_received");
                }

                // The analyser writes straight into the count and MIL fields through out, so each
                // failed try resets them to 0 and false.
                this.gl_valid_reponse = this.Analyse_Reponse_Lecture_DTC(reponse, out this.gl_DTC_count, out this.gl_MIL_on);

                // A valid reply leaves the loop at once; after five invalid replies the loop ends
                // and the worker goes on to the second request anyway.
                if (this.gl_valid_reponse)
                {
                    Variables_globales.Ajouter_Texte_message2("Reponse " + this.gl_raw_response, true);
                    Variables_globales.Ajouter_Texte_message2("Nb DTC " + this.gl_DTC_count.ToString(), true);
                    Variables_globales.Ajouter_Texte_message2("MIL ON " + this.gl_MIL_on.ToString(), true);

                    // Sortie anticipée du DO
                    break;
                }

                this.gl_nb_try++;
                Variables_globales.Ajouter_Texte_message2("Réponse " + this.gl_raw_response, true);
            }
            while (this.gl_nb_try < 5); // Solution temporaire

            _ = this.Dispatcher.Invoke(r_autorise_zentevel, this.ProgressLabel, Localizer.Get_string("value_info_waiting"));

            // The same counter is reused for the second loop, so it must be reset here.
            this.gl_nb_try = 0;

            switch (Variables_globales.global_interface)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_can_usb"), false);

                    break;

                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_j2534"), false);

                    break;

                default:
                    // Only the serial link runs Parametrage_CAN, and only when global_protocol is
                    // 6 or 8.
                    if (Variables_globales.global_protocol == 6 | Variables_globales.global_protocol == 8)
                    {
                        Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_can_parameter"), false);
                        Variables_globales.Parametrage_CAN();
                    }

                    break;
            }

            // Repeats until a valid reply or five failed tries; the break statements are the only
            // ways out.
            while (true)
            {
                string commande = Localizer.Get_string("value_info_perm_fault_code");

                try
                {
                    switch (Variables_globales.global_interface)
                    {
                        case Variables_globales.Interface.USBCAN_2A:
                            CanAdapter.CANUSB_Transmit(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance, commande);

                            break;

                        case Variables_globales.Interface.GODIAG_J2534:
                            Variables_globales.transmitJ2534(commande);

                            break;

                        default:
                            Variables_globales.global_serialport.Send_Data(commande);

                            break;
                    }
                }
                catch
                {
                    // Do noting
                }

                Variables_globales.Ajouter_Texte_message2("Commande " + commande, true);

                // The CAN adapter read has its own timeout, so the 330 ms pause is skipped for it.
                if (Variables_globales.global_interface != Variables_globales.Interface.USBCAN_2A)
                {
                    System.Threading.Thread.Sleep(330);
                }

                try
                {
                    // With protocol 6 or 8, J2534 and serial reads wait a further 350 ms, and the
                    // serial read is called with 1000u and the interface as arguments.
                    if (Variables_globales.global_protocol == 6 | Variables_globales.global_protocol == 8)
                    {
                        switch (Variables_globales.global_interface)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                CanAdapter.CANUSB_Lecture(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance,
                                    out reponse, Variables_globales.CAN_timeout);
                                break;

                            case Variables_globales.Interface.GODIAG_J2534:
                                System.Threading.Thread.Sleep(350);
                                reponse = Variables_globales.rxJ2534().Text;
                                break;

                            default:
                                System.Threading.Thread.Sleep(350);
                                Variables_globales.global_serialport.Read_Data(out TimedLine globl_serielle, 1000u, Variables_globales.global_interface);
                                reponse = globl_serielle.Text;
                                break;
                        }
                    }
                    else
                    {
                        switch (Variables_globales.global_interface)
                        {
                            case Variables_globales.Interface.USBCAN_2A:
                                CanAdapter.CANUSB_Lecture(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, (uint)CanAdapter.CanalUSBInstance,
                                    out reponse, Variables_globales.CAN_timeout);
                                break;

                            case Variables_globales.Interface.GODIAG_J2534:
                                reponse = Variables_globales.rxJ2534().Text;
                                break;

                            default:
                                Variables_globales.global_serialport.Read_Data(out TimedLine globl_serie, 1000u, Variables_globales.global_interface);
                                reponse = globl_serie.Text;
                                break;
                        }
                    }

                    Variables_globales.Ajouter_Texte_message2("Réponse " + reponse, true);
                }
                catch
                {
                    // A read error becomes the "no connection" text, which the analyser then
                    // rejects because it does not start with "43".
                    reponse = Localizer.Get_string("value_info_no_connexion");
                    Variables_globales.Ajouter_Texte_message2(reponse, false);
                }

                // Each try replaces gl_DTC_list with a new list, so only the last attempt's codes
                // or placeholder remain.
                this.gl_valid_reponse_perm = this.Analyse_Reponse_4309_DTC(reponse, out this.gl_perm_status,
                    out this.gl_DTC_perm_count, out this.gl_DTC_list);

                if (this.gl_valid_reponse_perm)
                {
                    break;
                }

                this.gl_nb_try++;
                Variables_globales.Ajouter_Texte_message2("Réponse " + this.gl_raw_response, true);
                Variables_globales.Ajouter_Texte_message2("MIL Status " + this.gl_perm_status, false);
                Variables_globales.Ajouter_Texte_message2("Nb DTC permanent " + this.gl_DTC_perm_count.ToString(), false);

                // The fifth failure ends the loop with gl_valid_reponse_perm false and gl_DTC_list
                // holding the "not applicable" entry.
                if (this.gl_nb_try >= 5)
                {
                    break;
                }
            }

            if (this.gl_valid_reponse_perm)
            {
                Variables_globales.Ajouter_Texte_message2("Reponse " + this.gl_raw_response, true);
                Variables_globales.Ajouter_Texte_message2("MIL Status " + this.gl_perm_status, false);
                Variables_globales.Ajouter_Texte_message2("Nb DTC permanent " + this.gl_DTC_perm_count.ToString(), false);
            }

            // The progress label is set to the request text once both loops have finished.
            _ = this.Dispatcher.Invoke(r_autorise_zentevel, this.ProgressLabel, Localizer.Get_string("value_info_perm_fault_code"));

            // Only the serial link with protocol 6 or 8 gets this extra command, and its reply is
            // read and thrown away.
            if ((Variables_globales.global_protocol == 6 | Variables_globales.global_protocol == 8) && (Variables_globales.global_interface != Variables_globales.Interface.USBCAN_2A && Variables_globales.global_interface != Variables_globales.Interface.GODIAG_J2534))
            {
                Variables_globales.global_serialport.Send_Data(Localizer.Get_string("value_info_no_idle_mode"));
                Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_no_idle_mode"), true);
                _ = Variables_globales.Read_Data();
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns: it stops the link, builds the description
        /// cache from the codes found, fills the list and the report, and shows a summary chosen
        /// from the MIL flag and the two counts.
        /// </summary>
        private void ReadDTC(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_stop_read_dtc"), false);

            // re-configuration CAN
            switch (Variables_globales.global_interface)
            {
                // The serial link is left open here; only the CAN adapter and the J2534 device are
                // stopped.
                case Variables_globales.Interface.USBCAN_2A:
                    CanAdapter.CANUSB_StopCAN_Channel(CanAdapter.CANUSB_Access, CanAdapter.CanalUSB, CanAdapter.CanalUSBInstance);

                    break;

                case Variables_globales.Interface.GODIAG_J2534:
                    Variables_globales.stopcomJ2534();
                    Variables_globales.disconnectJ2534();
                    Variables_globales.stopcomJ2534();

                    break;
            }

            this.BackButton.IsEnabled = true;
            this.ReadButton.IsEnabled = true;

            // The cache is rebuilt here, so descriptions added earlier by the debug button are
            // dropped.
            this.DTC_description_list = new System.Collections.Generic.List<DocumentProperties>();

            foreach (string item in this.gl_DTC_list)
            {
                // Failed-read and "no permanent code" entries are not looked up, so they neither get a
                // description nor count toward the report table.
                if (!item.Contains(Localizer.Get_string("value_info_id_not_applicable")) && !item.Contains(Localizer.Get_string("value_info_no_id_perm_dtc")))
                {
                    this.DTC_description_list.Add(this.Get_DTC_Description(item));
                }
            }

            // Count and MIL picture are shown only when the first reply parsed; otherwise the
            // codes box and picture keep their previous content.
            if (this.gl_valid_reponse)
            {
                this.MessageBox.Text = this.gl_DTC_count.ToString();

                if (this.gl_MIL_on)
                {
                    this.gl_uri_source = new System.Uri(Variables_globales.Picture_MIL_On);
                    this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
                    this.StatusImage.Source = this.gl_bmp_source;
                    this.StatusLabel.Content = Localizer.Get_string("value_info_MIL_on");
                }
                else
                {
                    this.gl_uri_source = new System.Uri(Variables_globales.Picture_MIL_Off);
                    this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
                    this.StatusImage.Source = this.gl_bmp_source;
                    this.StatusLabel.Content = Localizer.Get_string("value_info_MIL_off");
                }
            }

            // Numbering for the log lines starts at 1.
            int i = 1;

            // The three branches are: codes with descriptions go into a report table and the list;
            // a valid reply without codes means no permanent code; otherwise the read failed, so
            // it is reported as not tested.
            if (this.DTC_description_list.Count > 0)
            {
                this.objet_report.ListeDesObjets.Add(Localizer.Get_string("value_word_there_are") +
                    this.DTC_description_list.Count.ToString() + Localizer.Get_string("value_word_DTC"));

                // One header row plus one row per cached code, with three columns for number, code
                // and meaning; the header cells are made bold and centred first.
                ReportElement[,] _element = new ReportElement[this.DTC_description_list.Count + 1, 3];

                for (int j = 0; j < 3; j++)
                {
                    _element[0, j] = new ReportElement();
                    _element[0, j].Content = string.Empty;
                    _element[0, j].FontStyle = ReportElement.ReportFontStyle.bold;
                    _element[0, j].Alignement = ReportElement.ReportAlignment.center;
                }

                // Relative widths 1, 2 and 3 give the columns a 1:2:3 split.
                _element[0, 0].Content = Localizer.Get_string("value_word_number");
                _element[0, 0].Relative_width = 1.0f;

                _element[0, 1].Content = Localizer.Get_string("value_word_DTC");
                _element[0, 1].Relative_width = 2.0f;

                _element[0, 2].Content = Localizer.Get_string("value_word_meaning");
                _element[0, 2].Relative_width = 3.0f;

                // Table row j+1 holds code j, so the printed numbers start at 1.
                for (int j = 0; j < this.DTC_description_list.Count; j++)
                {
                    _element[j + 1, 0] = new ReportElement();
                    _element[j + 1, 0].Content = System.Convert.ToString(j + 1);
                    _element[j + 1, 0].Alignement = ReportElement.ReportAlignment.center;
                    _element[j + 1, 1] = new ReportElement();
                    _element[j + 1, 1].Content = this.DTC_description_list[j].Get_DTC();
                    _element[j + 1, 1].Alignement = ReportElement.ReportAlignment.center;
                    _element[j + 1, 2] = new ReportElement();
                    _element[j + 1, 2].Content = this.DTC_description_list[j].Get_reference();
                    _element[j + 1, 2].Alignement = ReportElement.ReportAlignment.center;
                }

                this.objet_report.ListeDesObjets.Add(_element);

                // The list is filled from gl_DTC_list rather than the cache, so it shows every
                // entry the second reply produced.
                foreach (string item in this.gl_DTC_list)
                {
                    _ = this.CodeList.Items.Add(item);
                    // Each log line joins the running number, "F" and the code text, for example
                    // "DTC 1FP0133".
                    Variables_globales.Ajouter_Texte_message2("DTC " + i.ToString() + "F" + item, false);

                    i++;
                }
            }
            else if (this.gl_valid_reponse_perm)
            {
                Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_no_id_perm_dtc"),
                    false);
                _ = this.CodeList.Items.Add(Localizer.Get_string("value_info_no_id_perm_dtc"));

                this.objet_report.ListeDesObjets.Add(Localizer.Get_string("value_word_no_faultcode"));
            }
            else
            {
                Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_id_not_tested"),
                    false);
                _ = this.CodeList.Items.Add(Localizer.Get_string("value_info_id_not_tested"));

                this.objet_report.ListeDesObjets.Add(Localizer.Get_string("value_info_id_not_tested"));
            }

            // Selecting the first entry redraws the boxes for it through the SelectionChanged
            // handler if that handler is attached to the list.
            this.CodeList.SelectedIndex = 0;

            // Three bits: 4 when the MIL is off, 2 when the first reply reported codes, 1 when the
            // permanent count differs from that count. For example, MIL on with 2 codes and 2
            // permanent codes gives 0 + 2 + 0 = 2.
            int parite = (4 * System.Convert.ToInt16(!this.gl_MIL_on)) + (2 * System.Convert.ToInt16(this.gl_DTC_count > 0)) +
                         System.Convert.ToInt16(!(this.gl_DTC_perm_count == this.gl_DTC_count));

            // Each value 0 to 7 logs its own status text; values 0, 1, 3, 5, 6 and 7 also open a
            // message box, while 2 and 4 switch the primary picture to VIN-on.
            switch (parite)
            {
                // Value 0 is MIL on, no codes reported and a permanent count of 0.
                case 0:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_no_fault"),
                                Localizer.Get_string("value_info_complete"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_0"),
                        false);

                    break;

                case 1:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_faultcode_matchpending"),
                                Localizer.Get_string("value_info_task_complete"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_1"),
                        false);

                    break;

                // Value 2 is MIL on with codes whose number equals the permanent count.
                case 2:
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_2"),
                        false);
                    this.gl_uri_source = new System.Uri(Variables_globales.Picture_VIN_On);
                    this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
                    this.PrimaryImage.Source = this.gl_bmp_source;

                    break;

                case 3:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_no_faultcode_but_mil"),
                                Localizer.Get_string("value_info_task_complete"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_3"),
                        false);

                    break;

                // Value 4 is MIL off, no codes and no permanent code, the case where a failed
                // first read also ends up if the second read gave a count of 0.
                case 4:
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_4"),
                        false);
                    this.gl_uri_source = new System.Uri(Variables_globales.Picture_VIN_On);
                    this.gl_bmp_source = new System.Windows.Media.Imaging.BitmapImage(this.gl_uri_source);
                    this.PrimaryImage.Source = this.gl_bmp_source;

                    break;

                case 5:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_no_assignment_of_vin"),
                                Localizer.Get_string("value_word_total_control"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_5"),
                        false);

                    break;

                case 6:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_lack_of_communication"),
                                Localizer.Get_string("value_word_total_control"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_6"),
                        false);

                    break;

                case 7:
                    _ = System.Windows.MessageBox.Show(Localizer.Get_string("value_info_no_data_at_all"),
                                Localizer.Get_string("value_word_total_control"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status_7"),
                        false);

                    break;

                default:
                    Variables_globales.Ajouter_Texte_message2(Localizer.Get_string("value_info_status"), false);

                    break;
            }
        }

        /// <summary>
        /// Target of the LabelTextSetter delegate; the control is cast to Label, so passing any
        /// other control type throws InvalidCastException.
        /// </summary>
        private void Activeimage(Control control, string val)
        {
            ((Label)control).Content = val;
        }

        #endregion
    }

    /// <summary>
    /// Logique d'interaction pour Page_DTC.xaml
    /// </summary>
    public partial class Page_DTC : Page
    {
        /// <summary>
        /// Matches Activeimage's signature so the worker can pass a control and its text through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void LabelTextSetter(Control control, string val);

        private sealed partial class SelectionState
        {
            /// <summary>
            /// Set by RefreshDTC to the selected item's text just before the cache search.
            /// </summary>
            public string SelectedText;
        }
    }
}
