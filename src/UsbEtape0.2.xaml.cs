using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.Ports;
using System.Diagnostics;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour UsbEtape0.xaml
    /// </summary>
    public partial class UsbEtape0 : System.Windows.Controls.Page
    {
        public UsbEtape0()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Records the port list before the adapter is plugged in; step 1 compares against it.
        /// </summary>
        private void DrgBtn_Click(object sender, RoutedEventArgs e)
        {
            VarGlobSave.SaveportsBefor = System.IO.Ports.SerialPort.GetPortNames();
            UsbEtape1 nextpage = new UsbEtape1();
            this.NavigationService.Navigate(nextpage);
        }
        //lancer le navigatoue pour ouvrir le site internet
        private void GoTo_base_internet(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the Page frame from navigating to the link itself;
            // the default browser opens it.
            e.Handled = true;
        }
    }
}
