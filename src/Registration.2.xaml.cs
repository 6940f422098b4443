using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Registration.xaml
    /// </summary>
    public partial class Registration : System.Windows.Window
    {
        /// <summary>
        /// Set by the first construction and cleared only in OnClosing when activation did not
        /// succeed, so later constructions return before InitializeComponent and build no controls
        /// or registry value.
        /// </summary>
        private static bool bChargementDLL = false;
        private static bool bActivationOk = false;
        public Registration()
        {
            if (bChargementDLL == true)
            {
                return;
            }
            bChargementDLL = true;
            // Runs once per dialog lifetime; see the guard above.
            InitializeComponent();
            // Activation
            RegistryKey lm = Registry.CurrentUser; // définir le RegisterKey de CurrentUser
            try
            {
                // Each construction that passes the guard writes the conf.bhi value under conf.rw,
                // overwriting whatever is there; only a successful activation later replaces it
                // with conf.bhw.
                RegistryKey lmkey = lm.OpenSubKey(SoftString.conf.dblp, true); // définir le chemin de la Key en mode écriture
                if (lmkey == null)
                    lmkey = lm.CreateSubKey(SoftString.conf.dblp);
                lmkey.SetValue(SoftString.conf.rw, SoftString.conf.bhi); // enregistre la valeur
            }
            catch
            {

            }
            finally
            {
                // Registry errors are swallowed so the dialog still opens; the root key is closed
                // either way.
                lm.Close(); // libérer le registrykey
            }
        }

        /// <summary>
        /// Four rows of 36 characters, one row per five-character block of the activation code, in
        /// block order. The position of a character in its row gives its digit value.
        /// </summary>
        private static char[] [] RegTbl ={   new char[]{ 'C','I','O','U','0','6','D','J','P','V','1','7','E','K','Q','W','2','8','F','L','R','X','3','9','A','G','M','S','Y','4','B','H','N','T','Z','5'},
                                             new char[]{ 'J','P','V','1','D','7','E','K','Q','W','2','8','F','L','R','X','3','9','A','G','M','S','Y','4','B','H','N','T','Z','5','C','I','O','U','0','6'},
                                             new char[]{ 'Q','W','2','8','F','L','R','X','E','K','3','9','A','G','M','S','Y','4','B','H','N','T','Z','5','C','I','O','U','0','6','D','J','P','V','1','7'},
                                             new char[]{ 'X','3','9','A','G','M','S','Y','4','B','F','L','R','H','N','T','Z','5','C','I','O','U','0','6','D','J','P','V','1','7','E','K','Q','W','2','8'}
                                        };

        // Traitement de l'appuis sur le bouton 'Valider'
        private void OKButt_Click(object sender, RoutedEventArgs e)
        {
            // Test si le champs serie est vide
            if (SerieTextBox.Text == string.Empty)
            {
                MessageBox.Show(SoftString.conf.adl, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Test si le champs Code d'activation est vide
            if (ActivTextBox.Text == string.Empty)
            {
                MessageBox.Show(SoftString.conf.adw, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Test les valeurs de serie
            string SendSerie = SerieTextBox.Text;
            string TrtSerie = string.Empty;
            // Upper-casing and trimming come before filtering, so lower-case letters count and
            // surrounding spaces are dropped.
            SendSerie = SendSerie.ToUpper();
            SendSerie = SendSerie.Trim();
            // Keeps only A to Z; digits and punctuation are discarded, so the serial must hold at
            // least five letters somewhere.
            for (int i = 0; i < SendSerie.Length; i++)
            {
                int uI = (int)SendSerie[i];
                if ((uI >= 65) && (uI <= 90))
                {
                    TrtSerie += SendSerie[i].ToString();
                }
            }
            // At least five letters are needed because the value below is built from five
            // characters.
            if (TrtSerie.Length < 5)
            {
                MessageBox.Show(SoftString.conf.ado, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Builds a base-26 number from the first five characters of the upper-cased, trimmed
            // serial, with each character offset from 'A'. Example: "AAAAB" gives 1, "AAABA" gives
            // 26. The largest value for five letters is 26^5 - 1 = 11,881,375, which a double
            // holds exactly.
            double DncTrtSerie = 0;
            for (int i = 0; i < 5; i++)
            {
                DncTrtSerie = DncTrtSerie * 26;
                // Indexes SendSerie, not TrtSerie, so non-letters among the first five characters
                // give values outside 0 to 25.
                int uI = ((int)SendSerie[i] - 65);
                DncTrtSerie = DncTrtSerie + uI;
            }

            // Test la valeur du code d'activation
            double DncActivCode = 0;
            string SendActivCode = ActivTextBox.Text;
            SendActivCode = SendActivCode.ToUpper();
            SendActivCode = SendActivCode.Trim();
            // 23 characters means four 5-character blocks at 0-4, 6-10, 12-16 and 18-22; positions
            // 5, 11 and 17 are never read.
            if (SendActivCode.Length != 23)
            {
                MessageBox.Show(SoftString.conf.adr, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Premier bloc de 5 caractères encodage de la variable DncActivCode = DncTrtSerie
            for (int i = 4; i >= 0; i--)
            {
                // Reads the block from its last character to its first, so the character at index
                // 4 is the most significant digit. Every block has to decode to the same value as
                // the serial.
                char TrtChar = System.Convert.ToChar(SendActivCode[i]);

                int j = 0;
                // A character missing from the row leaves j at 36. It still adds to the total, and
                // the block then fails the comparison unless the totals happen to match.
                while ((j < 36) && (RegTbl[0][j] != TrtChar))
                {
                    j++;

                }
                // Five base-36 digits reach at most 36^5 - 1 = 60,466,175, which a double compares
                // exactly.
                DncActivCode = DncActivCode * 36;
                DncActivCode = DncActivCode + j;
            }
            if (DncActivCode != DncTrtSerie)
            {
                MessageBox.Show(SoftString.conf.adr, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Deuxieme  bloc de 5 caractères
            DncActivCode = 0;
            // Same decoding as the first block, using row 1.
            for (int i = 10; i >= 6; i--)
            {
                char TrtChar = System.Convert.ToChar(SendActivCode[i]);

                int j = 0;
                while ((j < 36) && (RegTbl[1][j] != TrtChar))
                {
                    j++;

                }
                DncActivCode = DncActivCode * 36;
                DncActivCode = DncActivCode + j;
            }
            if (DncActivCode != DncTrtSerie)
            {
                MessageBox.Show(SoftString.conf.adr, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Troisieme bloc de 5 caractères
            DncActivCode = 0;
            // Same decoding using row 2.
            for (int i = 16; i >= 12; i--)
            {
                char TrtChar = System.Convert.ToChar(SendActivCode[i]);

                int j = 0;
                while ((j < 36) && (RegTbl[2][j] != TrtChar))
                {
                    j++;

                }
                DncActivCode = DncActivCode * 36;
                DncActivCode = DncActivCode + j;
            }
            if (DncActivCode != DncTrtSerie)
            {
                MessageBox.Show(SoftString.conf.adr, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Quatrieme bloc de 5 caractères
            DncActivCode = 0;
            // Same decoding using row 3.
            for (int i = 22; i >= 18; i--)
            {
                char TrtChar = System.Convert.ToChar(SendActivCode[i]);

                int j = 0;
                while ((j < 36) && (RegTbl[3][j] != TrtChar))
                {
                    j++;

                }
                DncActivCode = DncActivCode * 36;
                DncActivCode = DncActivCode + j;
            }
            if (DncActivCode != DncTrtSerie)
            {
                MessageBox.Show(SoftString.conf.adr, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Sauvegarde l'activation
            RegistryKey lm = Registry.CurrentUser; // définir le RegisterKey de CurrentUser
            try
            {
                RegistryKey lmkey = lm.OpenSubKey(SoftString.conf.dblp, true); // définir le chemin de la Key en mode écriture
                if (lmkey == null)
                    lmkey = lm.CreateSubKey(SoftString.conf.dblp);
                // Replaces the conf.bhi value written by the constructor.
                lmkey.SetValue(SoftString.conf.rw, SoftString.conf.bhw); // enregistre la valeur
                // Message d'activation OK
                MessageBox.Show(SoftString.conf.adb, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Set before the shutdown starts, so OnClosing skips the confirmation prompt.
                bActivationOk = true;
                // Shutdown happens inside the try, so a registry failure above skips it silently
                // and leaves the dialog open.
                VarGlobSave.ExitApp = false;
                System.Windows.Application.Current.Shutdown();

            }
            catch
            {

            }
            finally
            {
                lm.Close(); // libérer le registrykey
            }

        }

        // Traitement de l'appuis sur le bouton 'Retour'
        private void CancelButt_Click(object sender, RoutedEventArgs e)
        {
            // Only shows a message; the dialog stays open.
            MessageBox.Show(SoftString.conf.acb, SoftString.conf.ich, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        // Traitement de l'appuis sur la croix rouge
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing without activation asks for confirmation; answering No keeps the window
            // open.
            if (!bActivationOk)
            {
                if (MessageBox.Show(SoftString.conf.adc, SoftString.conf.abf, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
                // Cleared whatever the answer, even when the close was cancelled.
                bChargementDLL = false;
            }
        }
    }
}
