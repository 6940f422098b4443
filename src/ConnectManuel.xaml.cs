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

        private void LoseConnectionClick(object sender, RoutedEventArgs e)
        {

            if (MessageBox.Show("Cancel current connection and restart program ?", "Quit ?", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                
                try
                {


                   
                    // This setting is written and fj is called before the new process starts. If a
                    // step throws, the steps before it are not undone.
                    Variables_globales.aip("AUTOCONNECTEXIT", false);

  
                    Variables_globales.ahh.fj();

                   
                    Process RestartProcess = new Process();
                    RestartProcess.StartInfo.FileName = Localizer.ge(617555828);
                    // The program is started from the directory of the running assembly, not from
                    // the current directory.
                    RestartProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


                    RestartProcess.StartInfo.Arguments = Variables_globales.ahb + Localizer.ge(617576851)+Variables_globales.ahi.ToString();

                    RestartProcess.Start();

                    // agx is cleared just before Shutdown, after the new instance has been
                    // started.
                    Variables_globales.agx = false;

                    App.Current.Shutdown();
                }
                catch
                {
                    return;
                }
            }
        }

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
        /// The radios share one group, so at most one is checked. If none is checked, agv keeps its
        /// previous value. agv is set even when the timing below is later rejected.
        /// </summary>
        private void ValiderProtocolClick(object sender, RoutedEventArgs e)
        {

            if (SaeJ1850VpwRadio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.SAEJ1850_VPW;
            }

            if (SaeJ1850PwmRadio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.SAEJ1850_PWM;
            }

            if (Iso14230SlowRadio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.ISO14230_slow;
            }

            if (Iso14230FastRadio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.ISO14230_fast;
            }

            if (Can11Bit500Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.CAN_11bit_500;
            }

            if (Can29Bit500Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.CAN_29bit_500;
            }

            if (Can11Bit250Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.CAN_11bit_250;
            }

            if (Can29Bit250Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.CAN_29bit_250;
            }

            if (Iso9141Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.ISO9141;
            }

            if (Saej1939Radio.IsChecked == true)
            {
                Variables_globales.agv = Variables_globales.ProtocolType.SAEJ1939;
            }

            try
            {
                // Empty, non-numeric or beyond Int16 text throws. The catch shows the same range
                // message as the explicit check.
                int intdelaiCan = System.Convert.ToInt16(timingValueTextBox.Text);

                if (intdelaiCan > 1020 || intdelaiCan < 0)
                {
                    MessageBox.Show("CAN timing must be between 0 and 1020 !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                

                // Integer division truncates: 1020 becomes 255, which still fits the byte, and
                // 1021 is rejected above. A value of 7 is stored as 1 and shown again as 4.
                intdelaiCan /= 4; //la valeur selectionnée doit être divisée par quatre pour avoir la réalité
                Variables_globales.agw.aiy = (byte)intdelaiCan;


            // These radios share a parent, so at most one is checked. If none is, aix is left
            // unchanged.
            if (TimingMode0Radio.IsChecked == true)
            {
                Variables_globales.agw.aix = 0;
            }

            if (TimingMode1Radio.IsChecked == true)
            { Variables_globales.agw.aix = 1; }

            if (TimingMode2Radio.IsChecked == true)
            { Variables_globales.agw.aix = 2; }


                // agj is set and the page returns only when the timing was accepted. After an
                // error the page stays open.
                Variables_globales.agj = true;
                NavigationService.GoBack();
            }
            catch
            {
                MessageBox.Show("CAN timing must be between 0 and 1020 !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            Variables_globales.Interface choixInterface = Variables_globales.ahd;
            switch (choixInterface)
            {
                // For USBCAN_2A, only CAN protocols stay selectable, and CAN 11 bits 500 kbaud is
                // preselected.
                case Variables_globales.Interface.USBCAN_2A:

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

            // An aix outside 0 to 2 leaves no timing mode checked.
            switch (Variables_globales.agw.aix)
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


            // This shows the stored value times four, the inverse of the division in
            // ValiderProtocolClick. The shown value is therefore always a multiple of 4.
            timingValueTextBox.Text =  System.Convert.ToString(4 * Variables_globales.agw.aiy);
        }

        #pragma warning restore 1591
    }
}
