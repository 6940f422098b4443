/*
 * Shows a title, a message and a checkbox; clicking OK saves the checkbox state under the current
 * user's registry and closes the dialog with a true result.
 */
using System.Windows;
using Microsoft.Win32;

namespace ObdDiagScanWpf
{
    public sealed partial class DialogCanMonitor
    {
        public DialogCanMonitor(string titleStr, string checkBoxStr, bool isChecked)
        {
            InitializeComponent();
            titleText.Text = titleStr;
            messageText.Text = checkBoxStr;
            dontShowAgainCheckBox.IsChecked = isChecked;
        }
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            RegistryKey registry1 = Registry.CurrentUser;
            // Opened writable so SetValue below can write; a missing key is created instead.
            RegistryKey key1 = registry1.OpenSubKey(@"Software\ObdDiagScan", true);
            if (key1 == null)
            {
                key1 = registry1.CreateSubKey(@"Software\ObdDiagScan");
            }
            // Stored as a string, such as "True" or "False", rather than a registry integer.
            key1.SetValue("CanMonitorCheckedValue", dontShowAgainCheckBox.IsChecked.ToString());
            this.DialogResult = true;
        }
    }
}
