/*
 * Yes/no window: Oui closes it with a true result and Non with false, and the caller branches on
 * that value.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogOpenInternet.xaml
    /// </summary>
    public sealed partial class DialogOpenInternet : Window
    {
        public DialogOpenInternet()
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
