/*
 * Modal notice window whose OK button closes it with a true result, while its link handler starts
 * a process from a localized string.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogBluetoothProblem.xaml
    /// </summary>
    public sealed partial class DialogBluetoothProblem : Window
    {
        public DialogBluetoothProblem()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoBluetoothDeviceSolution_RequestNavigate(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Localizer.ge(617557338));
            // Marking the event handled stops it from routing any further once the process has
            // been started.
            e.Handled = true;
        }
    }
}
