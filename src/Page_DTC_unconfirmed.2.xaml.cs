/*
 * Queries trouble-code data on a background worker and shows it, with descriptions from SQLite, on
 * a WPF page. Page_Load empties the navigation back stack and starts the worker. Its DoWork passes
 * two command strings to h.dm.cf, retrying each up to five times. It parses the replies with
 * DecodeMUI_DTCnb (count and Mil flag) and DecodeMUI_DTC (code list), using ReadMultiFrameResponse
 * when h.cs is 6 or 8. The results stay in instance fields that Worker_RunWorkerCompleted reads on
 * the UI thread to fill the list, lamp image and summary message. Selecting an entry runs
 * ShowSelectedDtcDescription and LoadDtcDescription against h.cj, while the demo and clear
 * handlers replace the list directly.
 */
namespace ObdDiagScanWpf
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    public sealed partial class Page_DTC_unconfirmed : Page
    {
        /// <summary>
        /// Lets Worker_DoWork hand StatusLabel updates to Dispatcher.Invoke, since the worker
        /// thread cannot set WPF control properties itself.
        /// </summary>
        private delegate void SetLabelContentHandler(Control control, string value);

        private BackgroundWorker worker;
        /// <summary>
        /// Set by Worker_DoWork from the first decoder; Worker_RunWorkerCompleted updates the count
        /// box and lamp image only when it is true.
        /// </summary>
        private bool dtcCountDecoded;
        private bool dtcListDecoded;
        /// <summary>
        /// Toggled by the secondary description check box; chooses which pair of columns
        /// LoadDtcDescription reads and which fallback text it shows when no row matches.
        /// </summary>
        private bool useSecondaryDescription;
        private BitmapImage bitmap;
        private Uri imageUri;
        private int dtcCount;
        private bool milOn;
        /// <summary>
        /// Number of entries in the list DecodeMUI_DTC returned, compared with dtcCount to pick the
        /// summary message.
        /// </summary>
        private int pendingDtcCount;
        private bool dtcListValid;
        /// <summary>
        /// Cleaned reply last seen by either decoder, stored before any validation so the retry
        /// logging in Worker_DoWork can show a rejected reply too.
        /// </summary>
        private string lastResponse;
        private List<string> dtcList;
        private string demoDtc;
        /// <summary>
        /// Attempt counter for the current query phase; reset to zero before each of the two retry
        /// loops.
        /// </summary>
        private int retryCount;

        // constructor
        public Page_DTC_unconfirmed() => InitializeComponent();

        // page load
        private void Page_Load(object o, RoutedEventArgs p)
        {
            // With the back stack emptied, back navigation cannot return to earlier pages;
            // BackButton_Click goes to MenuPrincipal explicitly instead.
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }

            DtcListBox.Items.Clear();
            h.wz(i.ey(-1450226746));
            h.wz(i.ey(-1450226923));
            h.wz(i.ey(-1450226746));
            // A fresh worker is built on each load; its RunWorkerCompleted event is raised on the
            // UI thread, where the controls are filled.
            worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Parses the count reply: after carriage returns and '&gt;' become spaces and the text is
        /// trimmed, it needs at least 17 characters and a 5-character prefix equal to
        /// i.ey(-1450235100), then converts characters 6 and 7 with h.en. Every failure returns
        /// false with a zero count and Mil false.
        /// </summary>
        private bool DecodeMUI_DTCnb(string Data, out int DTCcount, out bool Mil)
        {
            Data = Data.Replace('\r', ' ');
            Data = Data.Replace('>', ' ');
            Data = Data.Trim();

            lastResponse = Data;
            if (Data == string.Empty)
            {
                DTCcount = 0;
                Mil = false;
                return false;
            }

            // 5 + 3*4 = 17 characters is the shortest reply accepted, which also keeps
            // Substring(6, 2) below in range.
            var num = 4;
            var num2 = 5 + (3 * num);
            if (Data.Length < num2)
            {
                DTCcount = 0;
                Mil = false;
                return false;
            }

            var text = Data.Substring(0, 5);
            string text2 = i.ey(-1450235100);
            if (text != text2)
            {
                DTCcount = 0;
                Mil = false;
                return false;
            }

            // Bit 7 gives Mil and the low 7 bits the count: a value of 131 gives 131 & 240 = 128,
            // shifted right by 7 to 1, so Mil is true, and 131 & 127 = 3 codes.
            var num3 = h.en(Data.Substring(6, 2));
            Mil = ((num3 & 240) >> 7) == 1;
            DTCcount = num3 & 127;
            return true;
        }

        /// <summary>
        /// Parses the code-list reply into formatted codes. Each failure path adds the
        /// i.ey(-1450235096) marker to DTCs and returns false, so a failed parse still yields a
        /// one-entry list. MilPresent is set true for an even token count, for a lone zero count,
        /// or when the decoded count matches the leading count token.
        /// </summary>
        private bool DecodeMUI_DTC(string Data, out bool MilPresent, out int DTCcount, out List<string> DTCs)
        {
            MilPresent = false;
            DTCcount = 0;
            DTCs = new List<string>();
            DTCs.Clear();
            Data = Data.Replace('\r', ' ');
            Data = Data.Replace('>', ' ');
            Data = Data.Trim();

            lastResponse = Data;
            if (Data == string.Empty)
            {
                MilPresent = false;
                DTCcount = 0;
                DTCs.Add(i.ey(-1450235096));
                return false;
            }

            var num = 5;
            if (Data.Length < num)
            {
                MilPresent = false;
                DTCcount = 0;
                DTCs.Add(i.ey(-1450235096));
                return false;
            }

            // The reply must begin with the two characters of i.ey(-1450239427); they are removed
            // and the rest is split on spaces and converted with h.en, with any conversion
            // exception treated as failure.
            var text = Data.Substring(0, 2);
            string text2 = i.ey(-1450239427);
            if (text != text2)
            {
                MilPresent = false;
                DTCcount = 0;
                DTCs.Add(i.ey(-1450235096));
                return false;
            }

            int[] array;
            try
            {
                lastResponse = Data.Remove(0, 2);
                lastResponse = lastResponse.Trim();
                var stringSplitOptions = StringSplitOptions.RemoveEmptyEntries;
                char[] separator = new char[] { ' ' };
                var array2 = lastResponse.Split(separator, stringSplitOptions);
                array = new int[array2.Length];
                for (int index = 0; index < array2.Length; index++)
                {
                    array[index] = h.en(array2[index]);
                }
            }
            catch (Exception)
            {
                MilPresent = false;
                DTCcount = 0;
                DTCs.Add(i.ey(-1450235096));
                return false;
            }

            // An even token count is read as plain pairs; an odd count as a leading count value
            // followed by pairs. For example, 4 tokens give IEEERemainder 0 and two pairs.
            if (Math.IEEERemainder(Convert.ToDouble(array.Length), 2.0) == 0.0)
            {
                if (array.Length < 2)
                {
                    MilPresent = false;
                    DTCcount = 0;
                    DTCs.Add(i.ey(-1450235096));
                    return false;
                }

                for (int j = 0; j < array.Length; j += 2)
                {
                    // Pairs of two zeros are skipped, so a reply of only zero pairs succeeds with
                    // an empty list.
                    if (array[j] != 0 || array[j + 1] != 0)
                    {
                        DTCs.Add(FormatDtc(array[j], array[j + 1]));
                    }
                }

                MilPresent = true;
                DTCcount = DTCs.Count;
                return true;
            }

            // With fewer than three tokens there is no full pair after the count: a zero count
            // means success with the no-code entry, anything else fails.
            var num6 = array[0];
            if (array.Length < 3)
            {
                if (num6 == 0)
                {
                    MilPresent = true;
                    DTCcount = 0;
                    DTCs.Add(i.ey(-1450235072));
                    return true;
                }
                MilPresent = false;
                DTCcount = 0;
                DTCs.Add(i.ey(-1450235096));
                return false;
            }

            // Pairs start at index 1 after the count; the odd length keeps k + 1 in range.
            for (int k = 1; k < array.Length; k += 2)
            {
                if (array[k] != 0 || array[k + 1] != 0)
                {
                    DTCs.Add(FormatDtc(array[k], array[k + 1]));
                }
            }

            // A mismatch still returns true; only MilPresent differs. Tokens 2, 1, 51, 0, 0 give
            // one code against a count of 2, so MilPresent is false.
            if (DTCs.Count == num6)
            {
                MilPresent = true;
                DTCcount = DTCs.Count;
                return true;
            }
            MilPresent = false;
            DTCcount = DTCs.Count;
            return true;
        }

        /// <summary>
        /// Builds the code text: bits 7 and 6 of the first byte choose one of four prefix strings,
        /// then the low 6 bits of that byte and the whole second byte are appended, each formatted
        /// with i.ey(-1450246075). A first byte of 65 gives (65 &amp; 192) &gt;&gt; 6 = 1 and 65
        /// &amp; 63 = 1.
        /// </summary>
        private string FormatDtc(int DTCh, int DTCl)
        {
            var num = 0;
            var text = string.Empty;
            switch ((num = (DTCh & 192) >> 6))
            {
                case 0:
                    text += i.ey(-1450235012);
                    break;
                case 1:
                    text += i.ey(-1450235036);
                    break;
                case 2:
                    text += i.ey(-1450235028);
                    break;
                case 3:
                    text += i.ey(-1450235244);
                    break;
            }

            num = DTCh & 0x3F;
            text += num.ToString(i.ey(-1450246075));
            text += DTCl.ToString(i.ey(-1450246075));

            // A result equal to the entry ClearDtcButton_Click lists is replaced by the entry used
            // for an empty code list, so both lead to the same no-code text.
            if (text == i.ey(-1450235236))
            {
                text = i.ey(-1450235072);
            }

            return text;
        }

        /// <summary>
        /// True when the second character parses as a nonzero decimal digit, such as '1' in
        /// "P1234"; a '0' gives false by comparison, while a non-digit or a string shorter than two
        /// characters throws and the catch returns false.
        /// </summary>
        private bool IsManufacturerSpecific(string sDTC)
        {
            try
            {
                return Convert.ToByte(sDTC.Substring(1, 1)) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no entry is selected. Empty text and the no-code entries get one fixed
        /// pair of texts, the decode-failure marker another, and any other entry is looked up in
        /// the database.
        /// </summary>
        private void ShowSelectedDtcDescription()
        {
            if (DtcListBox.SelectedIndex == -1)
            {
                return;
            }
            var text = DtcListBox.SelectedItem.ToString();
            if (!(text == string.Empty || text == i.ey(-1450235072) || text == i.ey(-1450235236)))
            {
                if (!(text == i.ey(-1450235096)))
                {
                    // Adds 1 for a manufacturer-specific code and 2 when h.ci.fd is empty, so only
                    // 0 to 3 occur. Standard codes (0 and 2) use i.ey(-1450235159); manufacturer
                    // codes use h.ci.fe, and when h.ci.fd is empty (3) Dialog_Choix_Constructeur
                    // is shown modally before the label and query read h.ci.fd and h.ci.fe.
                    switch (1 * Convert.ToInt16(IsManufacturerSpecific(text)) + 2 * Convert.ToInt16(string.IsNullOrEmpty(h.ci.fd)))
                    {
                        default:
                            return;
                        case 0:
                            LoadDtcDescription(i.ey(-1450235159), text);
                            return;

                        case 1:
                            StatusLabel.Content = i.ey(-1450235365) + h.ci.fd;
                            LoadDtcDescription(h.ci.fe, text);
                            return;

                        case 2:
                            LoadDtcDescription(i.ey(-1450235159), text);
                            return;

                        case 3:
                            new Dialog_Choix_Constructeur().ShowDialog();
                            StatusLabel.Content = i.ey(-1450235365) + h.ci.fd;
                            LoadDtcDescription(h.ci.fe, text);
                            return;
                    }
                }
                // Reached only for the decode-failure marker that DecodeMUI_DTC adds.
                DescriptionTextBox.Text = i.ey(-1450235150);
                DetailTextBox.Text = i.ey(-1450235150);
                return;
            }
            // Reached for empty text and for both no-code entries.
            DescriptionTextBox.Text = i.ey(-1450235264);
            DetailTextBox.Text = i.ey(-1450235170);
        }

        /// <summary>
        /// Inserts msg and index between three fixed fragments, runs the command on h.cj and fills
        /// the two text boxes from the first row; the column pair and the no-row fallback both
        /// follow useSecondaryDescription. The command and reader go into the shared fields h.ck
        /// and h.cl, which DemoCheckBox_Checked also uses.
        /// </summary>
        private void LoadDtcDescription(string msg, string index)
        {
            h.ck = new SQLiteCommand(i.ey(-1450235335) + msg + i.ey(-1450235308) + index + i.ey(-1450235327))
            {
                Connection = h.cj
            };
            h.cl = h.ck.ExecuteReader();
            if (h.cl.Read())
            {
                if (!useSecondaryDescription)
                {
                    DescriptionTextBox.Text = h.cl.GetString(h.cl.GetOrdinal(i.ey(-1450235319)));
                    DetailTextBox.Text = h.cl.GetString(h.cl.GetOrdinal(i.ey(-1450235296)));
                }
                else
                {
                    DescriptionTextBox.Text = h.cl.GetString(h.cl.GetOrdinal(i.ey(-1450234468)));
                    DetailTextBox.Text = h.cl.GetString(h.cl.GetOrdinal(i.ey(-1450234446)));
                }
            }
            else
            {
                if (!useSecondaryDescription)
                {
                    DescriptionTextBox.Text = i.ey(-1450234451);
                    DetailTextBox.Text = string.Empty;
                }
                else
                {
                    DescriptionTextBox.Text = i.ey(-1450234556);
                    DetailTextBox.Text = string.Empty;
                }
            }

            h.cl.Close();
        }

        /// <summary>
        /// Gathers a reply split over several lines from h.dm.ww(). When the first line is exactly
        /// three characters, its characters 1 and 2 give a byte count. Each following line is one
        /// frame whose first two characters must be its frame number followed by i.ey(-1450243729).
        /// Failures return fixed marker strings.
        /// </summary>
        private string ReadMultiFrameResponse()
        {
            var text = string.Empty;
            var text2 = string.Empty;
            text = h.dm.ww();
            h.wz(i.ey(-1450234737) + text);
            var stringSplitOptions = StringSplitOptions.RemoveEmptyEntries;
            var c = Convert.ToChar(13);
            char[] separator = new char[] { c };
            var array = text.Split(separator, stringSplitOptions);
            if (array.Length == 0)
            {
                text = i.ey(-1450234705);
                return text;
            }

            for (int lineIndex = 0; lineIndex < array.Length; lineIndex++)
            {
                text2 = string.Empty;
                text2 = array[lineIndex].Replace('\r', ' ');
                text2 = text2.Trim();
                array[lineIndex] = text2;
            }

            // A first line of any other length is returned unchanged, so a single-line reply
            // passes straight to the decoder.
            if (array[0].Length != 3)
            {
                return array[0];
            }

            var num4 = 0;
            try
            {
                num4 = h.en(array[0].Substring(1, 2));
            }
            catch (Exception)
            {
                text = i.ey(-1450234686);
                return text;
            }

            // The frame count takes 6 bytes for the first frame and 7 for each later one: 20 gives
            // (20 - 6) / 7 = 2 with remainder 0, so 3 frames; 10 gives 0 remainder 4, so 2 frames.
            // Counts below 6 truncate toward zero and give 1 frame.
            var num5 = (num4 - 6) / 7;
            var num6 = num4 - 6 - (7 * num5);
            int num7 = 1 + num5 + ((num6 > 0) ? 1 : 0);
            // Needs the header line plus one line per frame.
            if (array.Length < num7 + 1)
            {
                text = i.ey(-1450234874);
                return text;
            }

            text = string.Empty;
            for (int frame = 0; frame < num7; frame++)
            {
                text2 = array[frame + 1];
                h.wz(i.ey(-1450234814) + frame.ToString() + i.ey(-1450234781) + text2);

                // A line shorter than two characters throws here; the exception leaves this method
                // and is caught in Worker_DoWork.
                var value = text2.Substring(0, 2);
                var value2 = frame.ToString() + i.ey(-1450243729);

                if (value != value2)
                {
                    text = i.ey(-1450234774);
                    return text;
                }

                text += text2.Substring(2);
            }

            try
            {
                separator = new char[] { ' ' };
                var array2 = text.Split(separator, stringSplitOptions);
                text = string.Empty;
                // Only the first num4 tokens are kept and any after them dropped; too few tokens
                // throw, and the catch returns a marker string.
                for (int k = 0; k < num4; k++)
                {
                    text = text + array2[k] + i.ey(-1450243693);
                }

                text = text.Trim();
            }
            catch (Exception)
            {
                text = i.ey(-1450233948);
            }
            return text;
        }

        private void DtcListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedDtcDescription();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            var content = new MenuPrincipal();
            NavigationService.Navigate(content);
        }

        /// <summary>
        /// Runs on the UI thread, so the 330 ms wait blocks the window. The reply is only passed
        /// with a prefix to h.en; the display is reset to the no-code state whatever the reply
        /// holds.
        /// </summary>
        private void ClearDtcButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(i.ey(-1450227453), i.ey(-1450227518), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                MessageBox.Show(i.ey(-1450227458), i.ey(-1450245873), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                try
                {
                    h.dm.cf(i.ey(-1450227672));
                }
                catch (Exception)
                {
                }

                h.wz(i.ey(-1450227617));
                System.Threading.Thread.Sleep(330);

                string response;
                try
                {
                    response = h.wx().bl;
                }
                catch (Exception)
                {
                    response = i.ey(-1450234357);
                }

                h.en(i.ey(-1450227592) + response, true);

                DtcCountTextBox.Text = i.ey(-1450238183);
                DtcListBox.Items.Clear();

                imageUri = new Uri(i.ey(-1450241205));
                bitmap = new BitmapImage(imageUri);
                ResultImage.Source = bitmap;

                imageUri = new Uri(i.ey(-1450237623));
                bitmap = new BitmapImage(imageUri);
                MilImage.Source = bitmap;
                MilStatusLabel.Content = i.ey(-1450237794);

                // Selecting the entry raises SelectionChanged, whose lookup shows the no-code
                // texts; the next two lines set the same strings directly.
                DtcListBox.Items.Add(i.ey(-1450235236));
                DtcListBox.SelectedIndex = 0;
                DescriptionTextBox.Text = i.ey(-1450235264);
                DetailTextBox.Text = i.ey(-1450235170);

                MessageBox.Show(i.ey(-1450226785), i.ey(-1450240881), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Both check box handlers re-run the lookup so the text boxes switch column pair at once.
        /// </summary>
        private void SecondaryDescriptionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            useSecondaryDescription = true;
            ShowSelectedDtcDescription();
        }

        private void SecondaryDescriptionCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            useSecondaryDescription = false;
            ShowSelectedDtcDescription();
        }

        /// <summary>
        /// Shows a random code from the database without querying through h.dm: the first query
        /// yields a row count, the second is built with the picked number, and the code is shown
        /// with the lamp image and label the worker uses when Mil is on.
        /// </summary>
        private void DemoCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(i.ey(-1450233872), i.ey(-1450240881), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            var random = new Random();

            h.ck = new SQLiteCommand(i.ey(-1450234018));
            h.ck.Connection = h.cj;
            // NextDouble is below 1.0, so 1 + floor gives an index from 1 to the row count.
            // 100 rows give 1 to 100.
            int num = Convert.ToInt16(1 + Math.Floor(Convert.ToInt32(h.ck.ExecuteScalar()) * random.NextDouble()));

            h.ck = new SQLiteCommand(i.ey(-1450233990) + num.ToString() + i.ey(-1450235327));
            h.ck.Connection = h.cj;
            h.cl = h.ck.ExecuteReader();
            h.cl.Read();

            demoDtc = h.cl.GetString(h.cl.GetOrdinal(i.ey(-1450234237)));
            h.cl.Close();

            DtcCountTextBox.Text = i.ey(-1450234231);

            imageUri = new Uri(i.ey(-1450241205));
            bitmap = new BitmapImage(imageUri);
            ResultImage.Source = bitmap;

            imageUri = new Uri(i.ey(-1450234191));
            bitmap = new BitmapImage(imageUri);
            MilImage.Source = bitmap;

            MilStatusLabel.Content = i.ey(-1450234169);
            ResultImage.Source = bitmap;
            DtcListBox.Items.Clear();
            DtcListBox.Items.Add(demoDtc);
            DtcListBox.SelectedIndex = 0;
            ShowSelectedDtcDescription();
        }

        /// <summary>
        /// Runs on the worker thread, so labels change only through Dispatcher.Invoke. Each phase
        /// passes DataSend to h.dm.cf, ignoring its exceptions, waits 330 ms, takes the reply and
        /// decodes it, leaving after a success or five failures; results stay in fields for
        /// Worker_RunWorkerCompleted.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var dMethod = new SetLabelContentHandler(SetLabelContent);

            Dispatcher.Invoke(dMethod, StatusLabel, i.ey(-1450234162));

            dtcList = new List<string>();
            dtcList.Clear();
            retryCount = 0;

            string DataSend;
            string str;
            while (true)
            {
                DataSend = i.ey(-1450234131);
                try
                {
                    h.dm.cf(DataSend);
                }
                catch (Exception)
                {
                }

                h.en(i.ey(-1450234351) + DataSend, true);
                System.Threading.Thread.Sleep(330);
                try
                {
                    // Any exception while taking the reply is replaced with a fixed string, which
                    // is then decoded like any other reply.
                    str = h.wx().bl;
                }
                catch (Exception)
                {
                    str = i.ey(-1450234357);
                }

                dtcCountDecoded = DecodeMUI_DTCnb(str, out dtcCount, out milOn);
                if (dtcCountDecoded)
                {
                    h.en(i.ey(-1450245376) + lastResponse, true);
                    h.en(i.ey(-1450234336) + dtcCount.ToString(), true);
                    h.en(i.ey(-1450234294) + milOn.ToString(), true);
                    break;
                }

                retryCount++;
                h.en(i.ey(-1450237548) + lastResponse, true);

                if (retryCount >= 5)
                    break;
            }

            Dispatcher.Invoke(dMethod, StatusLabel, i.ey(-1450237558));

            retryCount = 0;

            while (true)
            {
                DataSend = i.ey(-1450239434);
                try
                {
                    h.dm.cf(DataSend);
                }
                catch (Exception)
                {
                }

                h.en(i.ey(-1450234351) + DataSend, true);
                System.Threading.Thread.Sleep(330);
                try
                {
                    // For h.cs equal to 6 or 8 the reply is gathered line by line after a further
                    // 1000 ms; exceptions from either path, including those escaping
                    // ReadMultiFrameResponse, become a fixed string.
                    if (h.cs == 6 | h.cs == 8)
                    {
                        System.Threading.Thread.Sleep(1000);
                        str = ReadMultiFrameResponse();
                    }
                    else
                    {
                        str = h.wx().bl;
                    }

                    h.en(i.ey(-1450237527) + str, true);
                }
                catch (Exception)
                {
                    str = i.ey(-1450237492);
                    h.wz(str);
                }

                // The out arguments overwrite dtcList on every attempt, so after the loop it holds
                // the last attempt's list, a failure marker if all five failed.
                dtcListDecoded = DecodeMUI_DTC(str, out dtcListValid, out pendingDtcCount, out dtcList);
                if (dtcListDecoded)
                {
                    h.wz(i.ey(-1450245376) + lastResponse);
                    h.wz(i.ey(-1450237680) + dtcListValid.ToString());
                    h.wz(i.ey(-1450237648) + pendingDtcCount.ToString());
                    break;
                }

                retryCount++;
                h.wz(i.ey(-1450244525) + lastResponse);
                h.wz(i.ey(-1450237680) + dtcListValid.ToString());
                h.wz(i.ey(-1450237648) + pendingDtcCount.ToString());

                if (retryCount >= 5)
                    break;
            }

            Dispatcher.Invoke(dMethod, StatusLabel, i.ey(-1450237616));
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends; the two buttons are enabled here.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackButton.IsEnabled = true;
            ClearDtcButton.IsEnabled = true;
            if (dtcCountDecoded)
            {
                DtcCountTextBox.Text = dtcCount.ToString();

                if (milOn)
                {
                    imageUri = new Uri(i.ey(-1450234191));
                    bitmap = new BitmapImage(imageUri);
                    MilImage.Source = bitmap;
                    MilStatusLabel.Content = i.ey(-1450234169);
                }
                else
                {
                    imageUri = new Uri(i.ey(-1450237623));
                    bitmap = new BitmapImage(imageUri);
                    MilImage.Source = bitmap;
                    MilStatusLabel.Content = i.ey(-1450237794);
                }
            }

            var num = 1;
            // The list is empty only when decoding succeeded with every pair zero; failed decodes
            // still carry their marker entry.
            if (dtcList.Count > 0)
            {
                foreach (string text in dtcList)
                {
                    DtcListBox.Items.Add(text);
                    h.wz(i.ey(-1450237820) + num.ToString() + i.ey(-1450243729) + text);
                    num++;
                }
            }
            else
            {
                h.wz(i.ey(-1450235072));
                DtcListBox.Items.Add(i.ey(-1450235072));
            }

            // Selecting the first entry triggers the description lookup for it.
            DtcListBox.SelectedIndex = 0;

            // Packs three tests into 0 to 7: 4 when Mil is off, 2 when the count is above zero, 1
            // when the listed count differs from it. Mil on with 3 codes and 3 listed gives 0 + 2
            // + 0 = 2, which only sets the result image; no other value can reach default.
            switch (4 * Convert.ToInt16(!milOn) + 2 * Convert.ToInt16(dtcCount > 0) + 1 * Convert.ToInt16(!(pendingDtcCount == dtcCount)))
            {
                case 0:
                    MessageBox.Show(i.ey(-1450237761), i.ey(-1450237944), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450237869));
                    return;

                case 1:
                    MessageBox.Show(i.ey(-1450237014), i.ey(-1450237139), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450237112));
                    return;

                case 2:
                    h.wz(i.ey(-1450237239));

                    imageUri = new Uri(i.ey(-1450241205));
                    bitmap = new BitmapImage(imageUri);
                    ResultImage.Source = bitmap;

                    return;

                case 3:
                    MessageBox.Show(i.ey(-1450237428), i.ey(-1450236543), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450236500));
                    return;

                case 4:
                    h.wz(i.ey(-1450236625));

                    imageUri = new Uri(i.ey(-1450241205));
                    bitmap = new BitmapImage(imageUri);
                    ResultImage.Source = bitmap;

                    return;

                case 5:
                    MessageBox.Show(i.ey(-1450236576), i.ey(-1450236900), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450236889));
                    return;

                case 6:
                    MessageBox.Show(i.ey(-1450235952), i.ey(-1450236128), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450236085));
                    return;

                case 7:
                    MessageBox.Show(i.ey(-1450236199), i.ey(-1450236128), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    h.wz(i.ey(-1450231403));
                    return;

                default:
                    h.wz(i.ey(-1450231506));
                    return;
            }
        }

        /// <summary>
        /// The cast means any control other than a Label throws InvalidCastException on the UI
        /// thread.
        /// </summary>
        private void SetLabelContent(Control vController, string value)
        {
            ((Label)vController).Content = value;
        }
    }

}
