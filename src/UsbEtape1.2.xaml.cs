using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.Ports;
using System.Linq;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour UsbEtape1.xaml
    /// </summary>
    public partial class UsbEtape1 : System.Windows.Controls.Page
    {
        public UsbEtape1()
        {
            InitializeComponent();
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            VarGlobSave.SaveportsAfter = System.IO.Ports.SerialPort.GetPortNames();
            // Requires strictly more ports than the snapshot. If a port was removed while another
            // was added, the counts match and the user is sent back.
            if (VarGlobSave.SaveportsBefor.Length >= VarGlobSave.SaveportsAfter.Length)
            {
                MessageBox.Show(SoftString.conf.afl, SoftString.conf.igg, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.NavigationService.GoBack();
                return;
            }
            // Takes the first name in the new list that is absent from the snapshot as the adapter's port.
            VarGlobSave.PortNameSave = VarGlobSave.SaveportsAfter.Except(VarGlobSave.SaveportsBefor).First();
            VarGlobSave.SendMessageDebug(SoftString.conf.afn + VarGlobSave.PortNameSave);
            PortSelectLbl.Content = SoftString.conf.afn + VarGlobSave.PortNameSave; ;
            UsbEtape2 nextpage = new UsbEtape2();
            this.NavigationService.Navigate(nextpage);
        }
    }
}
