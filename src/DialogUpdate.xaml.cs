/*
 * Saves an update preference under one registry value name, chosen from four localized strings by
 * which of the two radio buttons is checked and whether the remember box is ticked, then closes
 * with true.
 */
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogUpdate.xaml
    /// </summary>
    public sealed partial class DialogUpdate : Window
    {
        public DialogUpdate()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            RegistryKey currentUserKey = Registry.CurrentUser;
            // The subkey is only created when a radio button is checked, so with neither checked
            // the dialog closes without touching the registry.
            RegistryKey classRootKey = currentUserKey.OpenSubKey(Localizer.ge(617571472), true);
            if (firstRadioButton.IsChecked == true)
            {
                if (classRootKey == null)
                {
                    currentUserKey.CreateSubKey(Localizer.ge(617571472));
                    classRootKey = currentUserKey.OpenSubKey(Localizer.ge(617571472), true);
                }
                // First radio button: a ticked remember box stores one string and an unticked box
                // stores another.
                if (rememberCheckBox.IsChecked == true)
                {
                    classRootKey.SetValue(Localizer.ge(617558215), Localizer.ge(617558066));
                }
                else
                {
                    classRootKey.SetValue(Localizer.ge(617558215), Localizer.ge(617558049));
                }
            }

            // Second radio button: the same value name gets two further strings, so four outcomes
            // stay distinct.
            if (secondRadioButton.IsChecked == true)
            {
                if (classRootKey == null)
                {
                    currentUserKey.CreateSubKey(Localizer.ge(617571472));
                    classRootKey = currentUserKey.OpenSubKey(Localizer.ge(617571472), true);
                }
                if (rememberCheckBox.IsChecked == true)
                {
                    classRootKey.SetValue(Localizer.ge(617558215), Localizer.ge(617558033));
                }
                else
                {
                    classRootKey.SetValue(Localizer.ge(617558215), Localizer.ge(617558023));
                }
            }

            DialogResult = true;
        }
    }
}
