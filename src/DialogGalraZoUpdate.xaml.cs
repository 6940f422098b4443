/*
 * Window whose link handler starts a process from a localized string and whose button closes it
 * with a true result.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogGalraZoUpdate.xaml
    /// </summary>
    public sealed partial class DialogGalraZoUpdate : Window
    {
        public DialogGalraZoUpdate()
        {
            InitializeComponent();
        }

        private void GalraZoSite_RequestNavigate(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Localizer.ge(617557960));
        }

        private void ButtonNon_Click(object sender, RoutedEventArgs e)
        {
            // Despite the Non name, this closes the dialog with true.
            DialogResult = true;
        }
    }
}
