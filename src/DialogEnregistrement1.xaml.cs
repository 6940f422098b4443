/*
 * Yes/no window: Oui closes it with a true result and Non with false, because setting DialogResult
 * on a window shown with ShowDialog ends the dialog.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogEnregistrement1.xaml
    /// </summary>
    public sealed partial class DialogEnregistrement1 : Window
    {
        public DialogEnregistrement1()
        {
            InitializeComponent();
        }

        private void ButtonOui_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonNon_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
