using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : ouverture du boîtier USB-CAN
    /// </summary>
    public partial class Connect_UsbCan_Step1 : Page
    {
        #region Public methods

        public Connect_UsbCan_Step1()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Ouvre le boîtier et démarre son canal à 500 kbit/s (le premier débit que la connexion
        /// essaie), puis passe à la connexion au calculateur ; reste sur la page avec un message
        /// si le boîtier ou sa DLL manque
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!CanAdapter.Ouvrir(500))
            {
                StatusLabel.Content = "Ouverture du boîtier USB-CAN impossible (détail dans le journal " + Variables_globales.AppStartLogPath + ")";
                return;
            }
            ConnectEtape1 etape1 = new ConnectEtape1();
            NavigationService.Navigate(etape1);
        }

        #endregion
    }
}
