/*
 * Window whose single close button saves the remember checkbox state under a current-user registry
 * subkey and returns true. Its link opens DialogIso15765 as a nested modal dialog and leaves this
 * window open.
 */
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogFlowControl.xaml
    /// </summary>
    public sealed partial class DialogFlowControl : Window
    {
        public DialogFlowControl()
        {
            InitializeComponent();
        }

        private void ButtonVu_Click(object sender, RoutedEventArgs e)
        {
            RegistryKey classesRootKey = Registry.CurrentUser;
            // When the key is missing, it is created and reopened writable before the value is
            // set.
            RegistryKey classRootKey = classesRootKey.OpenSubKey(Localizer.ge(617571472), true);
            if (classRootKey == null)
            {
                classesRootKey.CreateSubKey(Localizer.ge(617571472));
                classRootKey = classesRootKey.OpenSubKey(Localizer.ge(617571472), true);
            }
            // The nullable checkbox value is written as its string form, so a ticked box stores
            // True.
            classRootKey.SetValue(Localizer.ge(617575712), rememberChoiceCheckBox.IsChecked.ToString());
            DialogResult = true;
        }

        private void withFlowControlText_RequestNavigate(object sender, RoutedEventArgs e)
        {
            DialogIso15765 dialogIso15765 = new DialogIso15765();
            // The nested dialog's result is not used, and this window stays open after it closes.
            bool? res = dialogIso15765.ShowDialog();
        }
    }
}
