/*
 * Lets the user pick one of three Bluetooth adapter types, keeps the pick in the shared
 * Variables_globales.InterfaceSelectionnee, and paints the chosen button yellow. The constructor
 * reads whatever value is already stored. It highlights the matching button and enables Next only
 * for the three Bluetooth values, and it replaces any other value with Inconnue. Each choice
 * handler overwrites the shared value, sets the title and message labels, and repaints all
 * buttons. The validation handler traces and logs, then always opens BluetoothEtape0, which
 * receives the choice only through the shared field.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using ObdDiagScan;
using Point = System.Windows.Point;

namespace ObdDiagScanWpf
{
    /// <summary>
    ///     Logique d'interaction pour Page_Choix_B16_ZENTEVEL.xaml
    /// </summary>
    public sealed partial class Page_Choix_B16_ZENTEVEL : Page
    {
        /// <summary>
        /// Yellow highlight brush, a single instance shared by whichever button is currently
        /// selected.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _myBrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);

        /// <summary>
        /// White brush for unselected buttons.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _myrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

        public Page_Choix_B16_ZENTEVEL()
        {
            InitializeComponent();
            // All three buttons start white, so only the switch below can turn one of them yellow.
            StnButton.Background = _myrush;
            GalraZoButton.Background = _myrush;
            ElmButton.Background = _myrush;

            // InterfaceChoisie() sets the first message and the Next state and writes the first
            // log line.
            if (Variables_globales.InterfaceChoisie() == false)
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_non"), false);
                MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_non");

                NextButton.IsEnabled = false;
            }
            else
            {
                // The enum name of the stored value is appended to the localized text, e.g. the
                // text followed by STN_Bluetooth_16bits.
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_choisi") + Variables_globales.InterfaceSelectionnee.ToString(),
                    false);
                MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");
            }

            // This switch runs after the InterfaceChoisie() check, so it decides the result: a Bluetooth value
            // turns OK back on even when InterfaceChoisie() returned false, and any other value turns it off.
            switch (Variables_globales.InterfaceSelectionnee)
            {
                case Variables_globales.Interface.ELM_Bluetooth_8bits:
                    ElmButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                case Variables_globales.Interface.STN_Bluetooth_16bits:
                    NextButton.IsEnabled = true;
                    StnButton.Background = _myBrush;
                    break;

                case Variables_globales.Interface.GALRAZO_Bluetooth:
                    GalraZoButton.Background = _myBrush;
                    NextButton.IsEnabled = true;
                    break;

                // Inconnue, USB values and every other non-Bluetooth value land here. After this
                // the shared field holds Inconnue and Next stays disabled until one of the three
                // buttons is clicked.
                default:
                    NextButton.IsEnabled = false;
                    MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_non");
                    Variables_globales.Log(ObdDiagScan.Language.GetMessage("Appareil_non"), false);
                    Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.Inconnue;
                    break;
            }
        }

        /// <summary>
        /// Each choice handler stores its Interface value in InterfaceSelectionnee and repaints all three buttons, so
        /// exactly one stays yellow.
        /// </summary>
        private void button_choix_B16(object sender, RoutedEventArgs e)
        {
            // The shared field is written before the repaint. Enabling Next below is what lets
            // button_validation_de_choix run.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.STN_Bluetooth_16bits;
            TitleLabel.Content = ObdDiagScan.Language.GetMessage("B16_interface_1");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            StnButton.Background = _myBrush;
            GalraZoButton.Background = _myrush;
            ElmButton.Background = _myrush;
            NextButton.IsEnabled = true;
        }

        private void button_choix_Zentevel(object sender, RoutedEventArgs e)
        {
            // This button stores GALRAZO_Bluetooth, and TitleLabel shows the B16_interface_2 text.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.GALRAZO_Bluetooth;

            TitleLabel.Content = ObdDiagScan.Language.GetMessage("B16_interface_2");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            StnButton.Background = _myrush;
            GalraZoButton.Background = _myBrush;
            ElmButton.Background = _myrush;
            NextButton.IsEnabled = true;
        }

        private void button_choix_ELM_Bluetooth(object sender, RoutedEventArgs e)
        {
            // This button stores the 8-bit ELM Bluetooth value, the one the constructor maps back
            // to ElmButton.
            Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.ELM_Bluetooth_8bits;

            TitleLabel.Content = ObdDiagScan.Language.GetMessage("B16_interface_3");
            MessageLabel.Content = ObdDiagScan.Language.GetMessage("Appareil_ok");

            StnButton.Background = _myrush;
            GalraZoButton.Background = _myrush;
            ElmButton.Background = _myBrush;
            NextButton.IsEnabled = true;
        }

        private void button_validation_de_choix(object sender, RoutedEventArgs e)
        {
            // InterfaceSelectionnee is logged before leaving the page. BaseARecharger() only picks which message is logged, and
            // every Bluetooth choice goes to BluetoothEtape0.
            Variables_globales.writeInTrace(ObdDiagScan.Language.GetMessage("Traitement_choix") + Variables_globales.InterfaceSelectionnee);
            if (Variables_globales.BaseARecharger())
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Recharger_db"), false);
            }
            else
            {
                Variables_globales.Log(ObdDiagScan.Language.GetMessage("Pas_recharger_db"), false);
            }

            // A new BluetoothEtape0 is built on every click and gets no argument.
            var destinationPage = new BluetoothEtape0();
            NavigationService.Navigate(destinationPage);
        }
    }
}
