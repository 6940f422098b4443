/*
 * Page whose hyperlinks open in the system's default handler instead of navigating the page's own
 * frame.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Erreur_SQLite.xaml
    /// </summary>
    public sealed partial class Erreur_SQLite : Page
    {
        public Erreur_SQLite()
        {
            this.InitializeComponent();
        }
        private void method_open_link(object sender, RequestNavigateEventArgs e)
        {
            // Handled is set so the hosting frame does not also navigate to the link.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
