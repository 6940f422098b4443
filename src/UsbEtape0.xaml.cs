/*
 * Wizard page where the user confirms before plugging in a device. On OK, GetPortUsb runs a WMI
 * query and wraps each returned object in a ConnectionInfo, and a warning is shown if any path
 * contains a fixed text. The current serial port names are then stored in
 * Variables_globales.PortNamesBefore, and UsbEtape1 opens. UsbEtape1 compares its own list against
 * that stored list, so it must be taken before navigating.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : Etape 1
    /// </summary>
    public partial class UsbEtape0 : Page
    {
        #region Public methods

        public UsbEtape0()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Retourne la liste des ports Com utilisé par le systéme
        /// </summary>
        private List<ConnectionInfo> GetPortUsb()
        {
            List<ConnectionInfo> Ports = new List<ConnectionInfo>();
            // The query text comes from App.Environment_GetBaseFromHex. Get runs the query, and
            // the searcher is disposed before the results are enumerated.
            ManagementObjectSearcher searcher_portUSB = new ManagementObjectSearcher(App.Environment_GetBaseFromHex(("0" + "5" + "2" + "3" + "4" + "a" + "2" + "6" + "7" + "3")));
            ManagementObjectCollection Listes_perihpherique = searcher_portUSB.Get();
            searcher_portUSB.Dispose();
            foreach (ManagementObject Element in Listes_perihpherique)
            {
                // Each result gives three properties, read through App.Text_from_Hex names and
                // cast to string, which become the ConnectionInfo constructor arguments in that
                // order.
                Ports.Add(new ConnectionInfo((string)Element[App.Text_from_Hex(("0" + "6" + "2" + "e" + "7" + "6" + "2" + "6" + "3" + "70"))],
                                      (string)Element[App.Text_from_Hex(("0" + "6" + "2" + "e" + "7" + "6" + "2" + "6" + "4" + "63"))],
                                      (string)Element[App.Text_from_Hex(("0" + "6" + "2" + "e" + "7" + "6" + "2" + "6" + "4" + "51"))]));
            }
            Listes_perihpherique.Dispose();
            return (Ports);
        }

        /// <summary>
        /// Verifie l'état puis passe à la page suivante
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            List<ConnectionInfo> Get_Port_Usb;
            bool est_Arduino = false;

            Get_Port_Usb = GetPortUsb();
            foreach (ConnectionInfo PortEncour in Get_Port_Usb)
            {
                // The OR keeps the flag true once any path matches. An empty port list leaves it
                // false.
                est_Arduino = est_Arduino || PortEncour.GetPath().Contains(App.Text_from_Hex(("0" + "6" + "2" + "e" + "7" + "6" + "2" + "6" + "3" + "6D")));
            }
            if (est_Arduino == true)
            {
                // The message is a warning only, so the code goes on to the snapshot and
                // navigation whichever button closes it.
                MessageBox.Show(App.Text_from_Hex(("0" + "6" + "2" + "e" + "7" + "6" + "2" + "6" + "3" + "54" + "0" + "42" + "0" + "48" + "0" + "74" + "0" + "74" + "0" + "58" + "0" + "46" + "0" + "4f" + "0" + "62" + "0" + "28" + "0" + "42" + "0" + "53")), App.Text_from_Hex(("0" + "42" + "2" + "48" + "6" + "74" + "6" + "74" + "6" + "58" + "6" + "46" + "6" + "4f" + "6" + "62" + "6" + "28" + "6" + "42" + "6" + "53")), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // A later count comparison depends on this list, so if it were taken after the device
            // was plugged in, UsbEtape1 could not see a new port.
            Variables_globales.PortNamesBefore = SerialPort.GetPortNames();
            UsbEtape1 etape1 = new UsbEtape1();
            NavigationService.Navigate(etape1);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI with the shell, and Handled stops the hyperlink's own
            // navigation inside the page frame.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Btn_Connexion_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
