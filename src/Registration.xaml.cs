/*
 * Runs a registration window that checks an entered code against a 23-character key and stores
 * state in a per-user registry value. The constructor writes one value, and only while a static
 * flag is clear. The validate handler turns the code into a base-26 number. It then requires each
 * of four five-character key groups, read in base 36 through its own alphabet, to equal that
 * number. On success it writes another registry value, marks the exit as authorized and shuts the
 * application down; otherwise, closing the window asks for confirmation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Registration.xaml
    /// </summary>
    public sealed partial class Registration
    {
        //temoin_de_lancement
        private static bool FirstClosing = false;
        /// <summary>
        /// Set only after a successful key check, just before Shutdown, so Registration_Closing
        /// skips its confirmation prompt.
        /// </summary>
        private static bool AuthorizedExit = false;

        /// <summary>
        /// A character's index in this table is its base-36 digit for key characters 0 to 4. The
        /// four tables hold the same 36 symbols in different orders, so one code gives different
        /// characters in each group.
        /// </summary>
        private static Char[] KeyChars = { 'C', 'I', 'O', 'U', '0', '6', 'D', 'J', 'P', 'V', '1', '7',
                                           'E', 'K', 'Q', 'W', '2', '8', 'F', 'L', 'R', 'X', '3', '9',
                                           'A', 'G', 'M', 'S', 'Y', '4', 'B', 'H', 'N', 'T', 'Z', '5'};
        private static Char[] KeyChars2 = {'J', 'P', 'V', '1', 'D', '7', 'E', 'K', 'Q', 'W', '2', '8',
                                           'F', 'L', 'R', 'X', '3', '9', 'A', 'G', 'M', 'S', 'Y', '4',
                                           'B', 'H', 'N', 'T', 'Z', '5', 'C', 'I', 'O', 'U', '0', '6'};
        private static Char[] KeyChars3 = {'Q', 'W', '2', '8', 'F', 'L', 'R', 'X', 'E', 'K', '3', '9',
                                           'A', 'G', 'M', 'S', 'Y', '4', 'B', 'H', 'N', 'T', 'Z', '5',
                                           'C', 'I', 'O', 'U', '0', '6', 'D', 'J', 'P', 'V', '1', '7'};
        private static Char[] KeyChars4 = {'X', '3', '9', 'A', 'G', 'M', 'S', 'Y', '4', 'B', 'F', 'L',
                                           'R', 'H', 'N', 'T', 'Z', '5', 'C', 'I', 'O', 'U', '0', '6',
                                           'D', 'J', 'P', 'V', '1', '7', 'E', 'K', 'Q', 'W', '2', '8'};
        public Registration()
        {
            if (FirstClosing)
            {
                return;
            }
            FirstClosing = true;
            InitializeComponent();

            // Opens the subkey for writing and creates it if it is missing, then writes a fixed
            // value. Any registry exception is swallowed, leaving the value unwritten. The finally
            // block closes the CurrentUser root handle.
            RegistryKey _rscs = Registry.CurrentUser;
            try
            {
                RegistryKey _rsck = _rscs.OpenSubKey(Localizer.ge(617571472), true);
                if (_rsck == null)
                {
                    _rsck = _rscs.CreateSubKey(Localizer.ge(617571472));
                }
                _rsck.SetValue(Localizer.ge(617547597), Localizer.ge(617608306));
            }
            catch
            {
                return;
            }
            finally
            {
                _rscs.Close();
            }
        }

        #region click sur : VALIDER
        private void btn1_Click(object _object, RoutedEventArgs _routedEventArgs)
        {
            // Both empty checks compare exactly with string.Empty, so input made only of spaces
            // passes them and is trimmed later.
            if (CodeTextBox.Text == string.Empty)
            {
                MessageBox.Show(Localizer.ge(617608312), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (KeyTextBox.Text == string.Empty)
            {
                MessageBox.Show(Localizer.ge(617608283), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string chaine = CodeTextBox.Text;
            string mot_cle = string.Empty;

            chaine = chaine.ToUpper();
            chaine = chaine.Trim();
            // Counts the A to Z letters in the trimmed, uppercased code; fewer than five shows a
            // warning and stops.
            for (int i = 0; i < chaine.Length; i++)
            {
                int c = chaine[i];
                if (c >= 65 && c <= 90)
                {
                    mot_cle += chaine[i].ToString();
                }
            }
            if (mot_cle.Length < 5)
            {
                MessageBox.Show(Localizer.ge(617608612), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Builds a base-26 number from the first five characters of the trimmed code, each
            // minus 65. For example, "ABCDE" gives 0,1,2,3,4, and (((0*26+1)*26+2)*26+3)*26+4 =
            // 19010.
            double code = 0;
            for (int i = 0; i < 5; i++)
            {
                code *= 26;
                int nombre = chaine[i] - 65;
                code += nombre;
            }

            double verif = 0;
            string chaine_cle = KeyTextBox.Text;
            chaine_cle = chaine_cle.ToUpper();
            chaine_cle = chaine_cle.Trim();
            // The length is checked after trimming; the characters at indices 5, 11 and 17 are
            // never read.
            if (chaine_cle.Length != 23)
            {
                MessageBox.Show(Localizer.ge(617608693), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Reads indices 4 down to 0, so index 4 is the most significant base-36 digit and
            // index 0 the least. A character missing from the table gets position 36. The result
            // must equal code exactly.
            for (int i = 4; i >= 0; i--)
            {
                char lettre = Convert.ToChar(chaine_cle[i]);
                int position = 0;
                while (position < 36 && KeyChars[position] != lettre) { position++; }
                verif *= 36;
                verif += position;
            }
            if (verif != code)
            {
                MessageBox.Show(Localizer.ge(617608693), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            verif = 0;
            // Same decoding for indices 6 to 10 with KeyChars2; each group is compared with code
            // on its own.
            for (int i = 10; i >= 6; i--)
            {
                char lettre = Convert.ToChar(chaine_cle[i]);
                int position = 0;
                while (position < 36 && KeyChars2[position] != lettre) { position++; }
                verif *= 36;
                verif += position;
            }
            if (verif != code)
            {
                MessageBox.Show(Localizer.ge(617608693), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            verif = 0;
            // Indices 12 to 16, decoded through KeyChars3.
            for (int i = 16; i >= 12; i--)
            {
                char lettre = Convert.ToChar(chaine_cle[i]);
                int position = 0;
                while (position < 36 && KeyChars3[position] != lettre) { position++; }
                verif *= 36;
                verif += position;
            }
            if (verif != code)
            {
                MessageBox.Show(Localizer.ge(617608693), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            verif = 0;
            // Indices 18 to 22, decoded through KeyChars4; this is the last group that must match.
            for (int i = 22; i >= 18; i--)
            {
                char lettre = Convert.ToChar(chaine_cle[i]);
                int position = 0;
                while (position < 36 && KeyChars4[position] != lettre) { position++; }
                verif *= 36;
                verif += position;
            }
            if (verif != code)
            {
                MessageBox.Show(Localizer.ge(617608693), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Writes a different value under the same subkey and shows a message. It then turns
            // off the quit prompt in Variables_globales and shuts down. If an exception occurs
            // before Shutdown, it is swallowed and the application keeps running.
            RegistryKey _rscs = Registry.CurrentUser;
            try
            {
                RegistryKey _rsck = _rscs.OpenSubKey(Localizer.ge(617571472), true);
                if (_rsck == null)
                {
                    _rsck = _rscs.CreateSubKey(Localizer.ge(617571472));
                }
                _rsck.SetValue(Localizer.ge(617547597), Localizer.ge(617547938));
                MessageBox.Show(Localizer.ge(617608650), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                AuthorizedExit = true;
                Variables_globales.DemanderAvantDeQuitter = false;
                Application.Current.Shutdown();
            }
            catch
            {
                return;
            }
            finally
            {
                _rscs.Close();
            }
        }
        #endregion

        #region click sur : OK
        /// <summary>
        /// Only shows an information message; nothing else changes.
        /// </summary>
        private void btn2_Click(object _object, RoutedEventArgs _routedEventArgs)
        {
            MessageBox.Show(Localizer.ge(617608527), Localizer.ge(617555875), System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        #region Closing
        private void Registration_Closing(object _object, CancelEventArgs _cancelEventArgs)
        {
            // Without an authorized exit the user must confirm, and answering No cancels the
            // close. FirstClosing is cleared in both cases, so the next construction runs in full.
            if (!AuthorizedExit)
            {
                if (MessageBox.Show(Localizer.ge(617608704), Localizer.ge(617547493), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    _cancelEventArgs.Cancel = true;
                }
                FirstClosing = false;
            }
        }
        #endregion
    }
}
