/*
 * Exit confirmation window: Oui closes it with a true result and, when the checkbox is ticked,
 * first saves that choice under the current user's registry hive, while Non closes it with false
 * and writes nothing.
 */
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogExit.xaml
    /// </summary>
    public sealed partial class DialogExit : Window
    {
        public DialogExit()
        {
            InitializeComponent();
        }

        private void ButtonOui_Click(object sender, RoutedEventArgs e)
        {
            if (dontAskAgainCheckBox.IsChecked == true)
            {
                RegistryKey currentUserKey = Registry.CurrentUser;
                // The subkey is opened writable, and if it does not exist it is created and then
                // reopened so that SetValue has a writable key.
                RegistryKey classRootKey = currentUserKey.OpenSubKey(Localizer.ge(617571472), true);
                if (classRootKey == null)
                {
                    currentUserKey.CreateSubKey(Localizer.ge(617571472));
                    classRootKey = currentUserKey.OpenSubKey(Localizer.ge(617571472), true);
                }
                // The flag is stored as the string text of true, not as a registry number.
                classRootKey.SetValue(Localizer.ge(617557613), true.ToString());
            }
            DialogResult = true;
        }

        private void ButtonNon_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
