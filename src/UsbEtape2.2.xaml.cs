using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.Ports;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour UsbEtape2.xaml
    /// </summary>
    public partial class UsbEtape2 : System.Windows.Controls.Page
    {
        public UsbEtape2()
        {
            InitializeComponent();
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Plain forward step with no checks.
            UsbEtape3 nextpage = new UsbEtape3();
            this.NavigationService.Navigate(nextpage);
        }

    }
}
