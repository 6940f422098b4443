/*
 * Shows the results of a finished connection and records them in the report. On load it fills its
 * fields from Variables_globales: an interface label, the ECU address, the detected protocol name,
 * a shared status image for each protocol flag that is set, and two lists of PID descriptions,
 * supported and unsupported. The Next handler captures the foreground window into a new ReportItem
 * on the shared report and then opens the main menu. Every value comes from Variables_globales, so
 * those fields must be filled before the page's Loaded event fires.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace ObdDiagScanWpf
{
    #pragma warning disable 1591

    public sealed partial class ConnectEtape2 : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
    {
        public ConnectEtape2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The capture is taken before navigation, so the foreground window still shows this page's
        /// results when it is grabbed.
        /// </summary>
        private void BoutonSuivant(object sender, RoutedEventArgs e)
        {
            System.Drawing.Image ListeEntreesBitmap = ScreenCapture.CaptureForegroundWindow();
            ReportItem ListeEntreesItem = new ReportItem();
            ListeEntreesItem.Titre = "Entrees du module";
            // ListeDesObjets is typed as object, so whatever reads the report has to cast this
            // entry back to an image.
            ListeEntreesItem.ListeDesObjets = new List<object>();
            ListeEntreesItem.ListeDesObjets.Add(ListeEntreesBitmap);
            // Each click appends another item at the end, so clicking Next repeatedly adds
            // duplicate captures in click order.
            Variables_globales.Rapport.ListeReportItem.Add(ListeEntreesItem);

            MenuPrincipal menu = new MenuPrincipal();
            this.NavigationService.Navigate(menu);
        }

        private void FormLoad(object sender, RoutedEventArgs e)
        {
            Variables_globales.Interface choixInterface = Variables_globales.InterfaceSelectionnee;
            // Any enum value not listed here, including USBCAN_2A, falls through to the default
            // label.
            switch (choixInterface)
            {
                case Variables_globales.Interface.GODIAG_J2534:
                    interfaceTextBox.Text = "Godiag GT100";
                    break;
                case Variables_globales.Interface.GALRAZO_Bluetooth:
                    interfaceTextBox.Text = "ZENTEVEL COM Bluetooth";
                    break;
                case Variables_globales.Interface.GALRAZO_Usb:
                    interfaceTextBox.Text = "ZENTEVEL COM USB";
                    break;
                case Variables_globales.Interface.ELM_Bluetooth_8bits:
                    interfaceTextBox.Text = "ZENTEVEL/BELVENIA ELM Bluetooth";
                    break;
                case Variables_globales.Interface.ELM_Usb_8bits:
                    interfaceTextBox.Text = "ZENTEVEL/BELVENIA ELM USB";
                    break;
                case Variables_globales.Interface.STN_Bluetooth_16bits:
                    interfaceTextBox.Text = "ZENTEVEL/BELVENIA STN Bluetooth 16 bits";
                    break;
                case Variables_globales.Interface.STN_Usb_16_bits:
                    interfaceTextBox.Text = "ZENTEVEL/BELVENIA STN USB 16 bits";
                    break;

                default:
                    interfaceTextBox.Text = "ECU custom";
                break;
             }

            // These values are copied once at load and are not refreshed if the globals change
            // later.
            firstValueTextBox.Text = Variables_globales.ecumasteraddr;
            secondValueTextBox.Text = Variables_globales.DetectedProtocolName;

            // One BitmapImage is built and shared by all six status images. A slot whose flag is
            // false keeps the Source it was given in XAML.
            uri = new Uri(Localizer.ge(617555070));
            image = new BitmapImage(uri);


            // The flags are numbered 5, 7, 8, 9, 10 and 11 and map in order to statusImage1
            // through statusImage6.
            if (Variables_globales.protocole5Valide)
            {statusImage1.Source = image;}

            if (Variables_globales.protocole7Valide)
            {statusImage2.Source = image;}

            if (Variables_globales.protocole8Valide)
            {statusImage3.Source = image;}

            if (Variables_globales.protocole9Valide)
            {statusImage4.Source = image;}

            if (Variables_globales.protocole10Valide)
            {statusImage5.Source = image;}

            if (Variables_globales.protocole11Valide)
            {statusImage6.Source = image;}

            // name_PID_ drives the loop, and desciption_PID_[i] supplies the text for the same position. So desciption_PID_ must
            // be at least as long as name_PID_, or an IndexOutOfRangeException is thrown. The result of
            // Convert_Hexa_Decimal is used directly as an index into PID_available.
            for (int i = 0; i < Variables_globales.name_PID_.Length; i++)
            {
                if(Variables_globales.PID_available[Variables_globales.Convert_Hexa_Decimal(Variables_globales.name_PID_[i])])
                {
                    // Each description lands in exactly one of the two lists, so their item counts
                    // always add up to name_PID_.Length.
                    supportedListBox.Items.Add(Variables_globales.desciption_PID_[i]);
                }
                else
                {
                    unsupportedListBox.Items.Add(Variables_globales.desciption_PID_[i]);
                }
  
            }

            // If no entry is supported, the user is warned and is_adapter_connected is cleared, but the page stays
            // usable.
            if (supportedListBox.Items.Count == 0)
            {
                    // The box blocks until it is dismissed, and loading then finishes normally.
                    MessageBox.Show("No entry found on interface", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Variables_globales.is_adapter_connected = false;
            }
        }

        Uri uri;
        BitmapImage image;

        #pragma warning restore 1591
    }
}
