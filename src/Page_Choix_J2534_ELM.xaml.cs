/*
 * Lets the user pick one of four wired adapter families (ELM, GALRAZO, USBCAN and GoDiag), keeps
 * the pick in Variables_globales.InterfaceSelectionnee, and paints the chosen button yellow. The
 * constructor maps the stored value onto a button, and three different ELM/STN values share one
 * button. It turns any unmatched value, Bluetooth values from the other selection page included,
 * into Inconnue with Next disabled. The click handlers overwrite the shared value and repaint all
 * four buttons. The validation handler traces and logs, then picks the next page from the stored
 * value: a USBCAN step, a GoDiag step, or UsbEtape0 for everything else.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using ObdDiagScan;
using Point = System.Windows.Point;

namespace ObdDiagScanWpf
{
    /// <summary>
    ///     Logique d'interaction pour Page_Choix_J2534_ELM.xaml
    /// </summary>
    public sealed partial class Page_Choix_J2534_ELM : Page
    {
        /// <summary>
        /// Yellow highlight brush, a single instance shared by whichever button is currently
        /// selected.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _myBrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);

        /// <summary>
        /// White brush for the buttons that are not selected.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _myrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

        public Page_Choix_J2534_ELM()
        {
            InitializeComponent();
            // All four buttons are reset to white first, so only the switch below can make one of
            // them yellow.
            ElmButton.Background = _myrush;
            GalraZoButton.Background = _myrush;
            UsbCanButton.Background = _myrush;
            GoDiagButton.Background = _myrush;

            // InterfaceChoisie() sets the first message and Next state, and the switch below can
            // still change both.
            if (Variables_globales.InterfaceChoisie() == false)
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_non"), false);
                MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_non");
                NextButton.IsEnabled = false;
            }
            else
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_choisi") + Variables_globales.InterfaceSelectionnee.ToString(),
                    false);
                MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");
            }

            // This switch runs after the InterfaceChoisie() check, so it decides the result: a matching case
            // turns OK back on even when InterfaceChoisie() returned false, and the default turns it off.
            switch (Variables_globales.InterfaceSelectionnee)
            {
                // ELM_undefined, ELM_Usb_8bits and STN_Usb_16_bits all light ElmButton. Reopening
                // the page with STN_Usb_16_bits stored shows ElmButton yellow and keeps that exact
                // value until a button is clicked.
                case Variables_globales.Interface.ELM_undefined:
                    ElmButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                case Variables_globales.Interface.ELM_Usb_8bits:
                    ElmButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                case Variables_globales.Interface.STN_Usb_16_bits:
                    ElmButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;


                // The USB GALRAZO value only. GALRAZO_Bluetooth from the other page is not matched
                // and falls to default.
                case Variables_globales.Interface.GALRAZO_Usb:
                    GalraZoButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                case Variables_globales.Interface.USBCAN_2A:
                    UsbCanButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                case Variables_globales.Interface.GODIAG_J2534:
                    GoDiagButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                // If the page opens with ELM_Bluetooth_8bits stored, that value lands here and is
                // overwritten with Inconnue.
                default:
                    NextButton.IsEnabled = false;
                    MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_non");
                    Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_non"), false);
                    Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.Inconnue;
                    break;
            }
        }

        /// <summary>
        /// Each choice handler stores its Interface value in InterfaceSelectionnee and repaints all four buttons, so
        /// exactly one stays yellow.
        /// </summary>
        private void button_choix_ELM(object sender, RoutedEventArgs e)
        {
            // Clicking ELM always stores ELM_undefined. A more specific ELM_Usb_8bits or
            // STN_Usb_16_bits restored by the constructor is replaced once the user clicks this
            // button.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.ELM_undefined;
            TitleLabel.Content = ObdDiagScan.Language.GetMessage("J2534_interface_1");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            ElmButton.Background = _myBrush;
            GalraZoButton.Background = _myrush;
            UsbCanButton.Background = _myrush;
            GoDiagButton.Background = _myrush;
            NextButton.IsEnabled = true;
        }

        private void button_choix_Zentevel(object sender, RoutedEventArgs e)
        {
            // On this page the handler with the same name stores GALRAZO_Usb rather than the
            // Bluetooth value, and sets the J2534_interface_2 title.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.GALRAZO_Usb;

            TitleLabel.Content = ObdDiagScan.Language.GetMessage("J2534_interface_2");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            ElmButton.Background = _myrush;
            GalraZoButton.Background = _myBrush;
            UsbCanButton.Background = _myrush;
            GoDiagButton.Background = _myrush;
            NextButton.IsEnabled = true;
        }

        private void button_choix_J2534_Usb(object sender, RoutedEventArgs e)
        {
            // Although the handler is named J2534_Usb, it stores USBCAN_2A. That value is what
            // later routes validation to Connect_UsbCan_Step1.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.USBCAN_2A;

            TitleLabel.Content = ObdDiagScan.Language.GetMessage("J2534_interface_3");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            ElmButton.Background = _myrush;
            GalraZoButton.Background = _myrush;
            UsbCanButton.Background = _myBrush;
            GoDiagButton.Background = _myrush;
            NextButton.IsEnabled = true;
        }

        private void button_choix_godiag(object sender, RoutedEventArgs e)
        {
            // GODIAG_J2534 gets its own page at validation.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.GODIAG_J2534;

            TitleLabel.Content = ObdDiagScan.Language.GetMessage("J2534_interface_4");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            // The three other buttons go back to white, so only GoDiagButton stays yellow.
            ElmButton.Background = _myrush;
            GalraZoButton.Background = _myrush;
            UsbCanButton.Background = _myrush;
            GoDiagButton.Background = _myBrush;
            NextButton.IsEnabled = true;
        }

        private void button_validation_de_choix(object sender, RoutedEventArgs e)
        {
            // BaseARecharger() only picks which message is logged, and the navigation below does not depend
            // on it.
            Variables_globales.writeInTrace(ObdDiagScan.Language.GetMessage("Traitement_choix") + Variables_globales.InterfaceSelectionnee);
            // The same check and log order as on the Bluetooth selection page.
            if (Variables_globales.BaseARecharger())
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Recharger_db"), false);
            }
            else
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Pas_recharger_db"), false);
            }

            // The next page depends on InterfaceSelectionnee. USBCAN_2A and GODIAG_J2534 have their own steps, and
            // every other value, ELM and GALRAZO included, goes to UsbEtape0.
            switch (Variables_globales.InterfaceSelectionnee)
            {
                case Variables_globales.Interface.USBCAN_2A:
                    // Only this path writes MarqueurUsbCan, and it does so before the next page is
                    // constructed. The GoDiag and default paths leave MarqueurUsbCan unchanged.
                    Variables_globales.MarqueurUsbCan = "USB_CAN";
                    // A new step page is constructed on each click. The choice reaches it only
                    // through the shared fields set above.
                    var destinationPage = new Connect_UsbCan_Step1();
                    NavigationService.Navigate(destinationPage);
                    break;

                case Variables_globales.Interface.GODIAG_J2534:
                    // GoDiag path. It does not write MarqueurUsbCan.
                    var destinationPage2 = new Connect_GoDiag_Step1();
                    NavigationService.Navigate(destinationPage2);
                    break;

                default:
                    // Handles ELM_undefined, ELM_Usb_8bits, STN_Usb_16_bits and GALRAZO_Usb, so
                    // all of these share one USB step.
                    var destinationPage3 = new UsbEtape0();
                    NavigationService.Navigate(destinationPage3);
                    break;
            }
        }
    }
}
