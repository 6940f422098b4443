/*
 * Lets the user pick a protocol and a CAN timing by hand, or restart the program. On load it hides
 * a notice and limits the protocol radios according to the selected interface, then restores the
 * timing mode from ReglagesConnexion.Header and the timing value as Address times four. Validating
 * writes mon_protocole_choisi, stores a quarter of the timing in Address and the mode in Header,
 * sets ProtocoleManuel and goes back to the previous page. Because the timing is divided on save
 * and multiplied on load, any remainder is lost on the round trip. The restart handler closes the
 * adapter, launches a new process with the COM port and baud rate as arguments, and shuts this one
 * down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace ObdDiagScanWpf
{
    #pragma warning disable 1591

    public sealed partial class ConnectManuel : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
    {
        public ConnectManuel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Choosing Cancel does nothing. After OK, any exception inside the try is swallowed and
        /// the application keeps running, even if the adapter was already closed.
        /// </summary>
        private void LoseConnectionClick(object sender, RoutedEventArgs e)
        {

            if (MessageBox.Show("Cancel current connection and restart program ?", "Quit ?", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                
                try
                {


                   
                    // This setting is written and Close is called before the new process starts. If a
                    // step throws, the steps before it are not undone.
                    Variables_globales.Log("AUTOCONNECTEXIT", false);

  
                    Variables_globales.Adapter.Close();

                   
                    Process RestartProcess = new Process();
                    // The executable name comes from a localized resource, and the process runs
                    // with the folder of the running assembly as its working directory.
                    RestartProcess.StartInfo.FileName = Localizer.ge(617555828);
                    RestartProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


                    // The arguments are the COM port, a separator taken from the localizer, and
                    // Baudrate5 as text.
                    RestartProcess.StartInfo.Arguments = Variables_globales.comPort + Localizer.ge(617576851)+Variables_globales.Baudrate5.ToString();

                    RestartProcess.Start();

                    // DemanderAvantDeQuitter is cleared just before Shutdown, after the new instance has been
                    // started.
                    Variables_globales.DemanderAvantDeQuitter = false;

                    // Shutdown is called right after Start and does not wait for the new process.
                    App.Current.Shutdown();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// This handler only turns the timing controls on and never turns them off. The warning
        /// appears only if overrideCheckBox is checked when the event fires.
        /// </summary>
        private void CanBandCheck(object sender, RoutedEventArgs e)
        {
            timingGroupBox.IsEnabled = true;
            timingValueTextBox.IsEnabled = true;

            if (overrideCheckBox.IsChecked == true)
            {
                MessageBox.Show("Please be aware that the presence of a can filter may disturb the connection process !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The radios share one group, so at most one is checked. If none is checked, mon_protocole_choisi keeps its
        /// previous value. mon_protocole_choisi is set even when the timing below is later rejected.
        /// </summary>
        private void ValiderProtocolClick(object sender, RoutedEventArgs e)
        {

            if (SaeJ1850VpwRadio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1850_VPW;
            }

            if (SaeJ1850PwmRadio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1850_PWM;
            }

            if (Iso14230SlowRadio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO14230_slow;
            }

            if (Iso14230FastRadio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO14230_fast;
            }

            if (Can11Bit500Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_11bit_500;
            }

            if (Can29Bit500Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_29bit_500;
            }

            if (Can11Bit250Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_11bit_250;
            }

            if (Can29Bit250Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.CAN_29bit_250;
            }

            if (Iso9141Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.ISO9141;
            }

            if (Saej1939Radio.IsChecked == true)
            {
                Variables_globales.mon_protocole_choisi = Variables_globales.ProtocolType.SAEJ1939;
            }

            try
            {
                // Empty or non-numeric text throws FormatException and text outside the Int16
                // range throws OverflowException. Both are handled by the catch below, which shows
                // the same range message.
                int intdelaiCan = System.Convert.ToInt16(timingValueTextBox.Text);

                if (intdelaiCan > 1020 || intdelaiCan < 0)
                {
                    MessageBox.Show("CAN timing must be between 0 and 1020 !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                

                // For example, 1020 becomes 255, the largest byte value, and 7 becomes 1, so the
                // page later shows 4 instead of 7.
                intdelaiCan /= 4; //la valeur selectionnée doit être divisée par quatre pour avoir la réalité
                // Address holds the quartered timing here, not an address. The range check above
                // keeps the cast within 0 to 255.
                Variables_globales.ReglagesConnexion.Address = (byte)intdelaiCan;


            // These radios share a parent, so at most one is checked. If none is, Header is left
            // unchanged.
            if (TimingMode0Radio.IsChecked == true)
            {
                Variables_globales.ReglagesConnexion.Header = 0;
            }

            if (TimingMode1Radio.IsChecked == true)
            { Variables_globales.ReglagesConnexion.Header = 1; }

            if (TimingMode2Radio.IsChecked == true)
            { Variables_globales.ReglagesConnexion.Header = 2; }


                // ProtocoleManuel is set and the page returns only when the timing was accepted. After an
                // error the page stays open.
                Variables_globales.ProtocoleManuel = true;
                // Going back returns to whichever page opened this one, and that page then sees
                // ProtocoleManuel set.
                NavigationService.GoBack();
            }
            catch
            {
                MessageBox.Show("CAN timing must be between 0 and 1020 !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            Variables_globales.Interface choixInterface = Variables_globales.InterfaceSelectionnee;
            switch (choixInterface)
            {
                // With this interface only the CAN and SAEJ1939 radios stay enabled, and 11-bit
                // 500 is preselected each time the page loads, replacing any earlier choice.
                case Variables_globales.Interface.USBCAN_2A:

                    // For interfaces not listed here, the notice keeps the visibility set in XAML.
                    usbNoticeTextBlock.Visibility = Visibility.Hidden;

                    Iso14230FastRadio.IsEnabled = false;
                    Iso14230SlowRadio.IsEnabled = false;
                    Iso9141Radio.IsEnabled = false;

                    SaeJ1850PwmRadio.IsEnabled = false;
                    SaeJ1850VpwRadio.IsEnabled = false;

                    Can11Bit500Radio.IsChecked = true;
                    break;


                case Variables_globales.Interface.GODIAG_J2534:
                    usbNoticeTextBlock.Visibility = Visibility.Hidden;
                    break;
            }

            // An Header outside 0 to 2 leaves no timing mode checked.
            switch (Variables_globales.ReglagesConnexion.Header)
            {

                case 0:
                    TimingMode0Radio.IsChecked = true;
                    break;
                case 1:
                    TimingMode1Radio.IsChecked = true;
                    break;
                case 2:
                    TimingMode2Radio.IsChecked = true;
                    break;
            }


            // This is the inverse of the divide-by-four on save. For example, a stored Address of
            // 63 is shown as 252.
            timingValueTextBox.Text =  System.Convert.ToString(4 * Variables_globales.ReglagesConnexion.Address);
        }

        #pragma warning restore 1591
    }
}
