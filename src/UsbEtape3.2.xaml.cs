using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.Ports;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour UsbEtape3.xaml
    /// </summary>
    public partial class UsbEtape3 : System.Windows.Controls.Page
    {
        public UsbEtape3()
        {
            InitializeComponent();
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Plain forward step with no checks.
            UsbEtape4 nextpage = new UsbEtape4();
            this.NavigationService.Navigate(nextpage);
        }
    }
}
