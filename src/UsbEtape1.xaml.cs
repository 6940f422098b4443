/*
 * Second wizard page, reached from UsbEtape0 after its port-name snapshot. On OK it reads the
 * serial port names again and compares them with that snapshot to find the newly connected port.
 * If none appeared it reports an error and goes back; otherwise it stores the port name, shows it,
 * records a start time and moves on to UsbEtape2.
 */
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : Etape 2
    /// </summary>
    public partial class UsbEtape1 : Page
    {
        #region Public methods

        public UsbEtape1()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Verifie l'état puis passe à la page suivante
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Variables_globales.PortNamesAfter = SerialPort.GetPortNames();
            // Only the counts are compared. For example, before {COM1, COM3} and after {COM1,
            // COM4} is two against two and is rejected, even though COM4 is new.
            if (Variables_globales.PortNamesBefore.Length >= Variables_globales.PortNamesAfter.Length )
            {
                MessageBox.Show(App.Text_from_Hex(("0" + "8" + "2" + "0" + "6" + "2" + "5" + "6" + "e" + "6" + "e" + "6" + "5" + "6" + "4" + "6" + "5" + "6" + "3" + "6" + "4" + "6" + "5" + "6" + "2" + "6" + "2" + "6" + "2" + "6" + "6" + "6" + "6" + "29" + "6" + "68" + "6" + "61" + "6" + "72" + "6" + "64" + "6" + "65" + "6" + "64" + "6" + "20" + "6" + "2e")),
                                App.Text_from_Hex(("0" + "62" + "4" + "55" + "4" + "57" + "4" + "42" + "4" + "5a" + "4" + "61" + "4" + "35" + "4" + "30" + "4" + "49" + "4e" + "42" + "62" + "55" + "62" + "57" + "62" + "42" + "62" + "5a" + "62" + "61" + "62" + "35" + "62" + "30" + "62" + "49" + "62" + "4e")),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                // Returns to the UsbEtape0 page, where OK takes a fresh snapshot before coming
                // back here.
                NavigationService.GoBack();
            }
            else
            {
                // The name missing from the first list is taken as the new port, e.g. before
                // {COM1, COM5}, after {COM1, COM4, COM5} gives COM4.
                Variables_globales.Text_port_Arduino = Variables_globales.PortNamesAfter.Except(Variables_globales.PortNamesBefore).First();
                // Passes a fixed text followed by the chosen port name, with false, to
                // Variables_globales.Create_Text_from_Hex.
                Variables_globales.Create_Text_from_Hex(App.Text_from_Hex(("0" + "6" + "2" + "8" + "6" + "5" + "7" + "2" + "7" + "6" + "7" + "6" + "5" + "6" + "74" + "6" + "5" + "6" + "2" + "20")) + Variables_globales.Text_port_Arduino,false);
                SelectedPortLabel.Content = (App.Text_from_Hex(("0" + "6" + "4" + "7" + "5" + "6" + "1" + "6" + "6" + "5" + "62" + "22" + "3a" + "32" + "6c" + "76" + "7" + "6" + "4" + "3a" + "34" + "64" + "6" + "3be")))+ Variables_globales.Text_port_Arduino;
                // Stores the local time in 100-nanosecond ticks at the moment the port was chosen.
                Variables_globales.ConnectionStartTicks = System.DateTime.Now.Ticks;
                UsbEtape2 etape2 = new UsbEtape2();
                NavigationService.Navigate(etape2);
            }
        }
        #endregion

    }
}
