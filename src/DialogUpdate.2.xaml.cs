/*
 * Stores the edition picked in the dialog as the "Version" value under the current user's registry
 * key and closes the dialog with a positive result.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour DialogUpdate.xaml
    /// </summary>
    public sealed partial class DialogUpdate : Window
    {
        public DialogUpdate()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Répertorie les informations du produit
        /// </summary>
        private void ValiderClick(object sender, RoutedEventArgs e)
        {

            // Writes the chosen edition to the "Version" value under HKCU\SOFTWARE\Obvaza\App.
            // The key is opened writable and created on first use.
            RegistryKey keyHKCU = Registry.CurrentUser;
            RegistryKey key = keyHKCU.OpenSubKey(@"SOFTWARE\Obvaza\App", true);
            // The radio buttons pick Free or Pro and the checkbox picks the Ext or Int suffix,
            // e.g. Pro with the box ticked writes "Pro Ext".
            if (this.radioButtonLibre.IsChecked == true)
            {
                // A missing key is created only inside a checked branch, so nothing is written if
                // neither radio button is checked.
                if (key == null)
                {
                    keyHKCU.CreateSubKey(@"SOFTWARE\Obvaza\App");
                    key = keyHKCU.OpenSubKey(@"SOFTWARE\Obvaza\App", true);
                }
                if (this.autreCheckBox.IsChecked == true)
                    key.SetValue("Version", "Free Ext");
                else
                    key.SetValue("Version", "Free Int");
            }
            if (this.radioButtonPro.IsChecked == true)
            {
                if (key == null)
                {
                    keyHKCU.CreateSubKey(@"SOFTWARE\Obvaza\App");
                    key = keyHKCU.OpenSubKey(@"SOFTWARE\Obvaza\App", true);
                }
                if (this.autreCheckBox.IsChecked == true)
                    key.SetValue("Version", "Pro Ext");
                else
                    key.SetValue("Version", "Pro Int");


            }
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true, even when nothing was written.
            this.DialogResult = true;
        }
    }
}
