/*
 * Crash window with three buttons that record a choice in SelectedAction and close the window, so
 * the caller must read both the dialog result and SelectedAction.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogCrash.xaml
    /// </summary>
    public sealed partial class DialogCrash : Window
    {
        /// <summary>
        /// 0 for continue (result true), 1 for trace and 2 for help (both result false), so only
        /// this field tells trace apart from help.
        /// </summary>
        public int SelectedAction;

        public DialogCrash()
        {
            InitializeComponent();
        }

        private void ButtonTrace_Click(object sender, RoutedEventArgs e)
        {
            SelectedAction = 1;
            DialogResult = false;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            SelectedAction = 2;
            DialogResult = false;
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            SelectedAction = 0;
            DialogResult = true;
        }
    }
}
