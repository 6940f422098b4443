using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : ouverture de l'interface J2534 GODIAG
    /// </summary>
    public partial class Connect_GoDiag_Step1 : Page
    {
        #region Public methods

        public Connect_GoDiag_Step1()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Ouvre l'interface (son identifiant va dans ulDeviceId) puis passe à la connexion au
        /// calculateur ; reste sur la page avec un message si le pilote ou l'interface manque
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!WrapperGodiagJ2534.DriverInstalled())
            {
                StatusLabel.Content = "Pilote J2534 introuvable : " + WrapperGodiagJ2534.PassThru.GodiagJ2534;
                Variables_globales.Log("J2534 : " + StatusLabel.Content, false);
                return;
            }
            uint status;
            string erreur = string.Empty;
            try
            {
                // L'interface peut être restée ouverte par un passage précédent sur la page
                WrapperGodiagJ2534.CloseDevice(Variables_globales.ulDeviceId);
                status = WrapperGodiagJ2534.OpenDevice(out Variables_globales.ulDeviceId);
                if (status != 0)
                {
                    WrapperGodiagJ2534.GetLastErrorText(out erreur);
                }
            }
            catch (Exception ex)
            {
                status = (uint)WrapperGodiagJ2534.ErrorCode.ERR_FAILED;
                erreur = ex.Message;
            }
            if (status != 0)
            {
                StatusLabel.Content = "Ouverture de l'interface J2534 impossible : " + ((WrapperGodiagJ2534.ErrorCode)status).ToString() + " " + erreur;
                Variables_globales.Log("J2534 : " + StatusLabel.Content, false);
                return;
            }
            Variables_globales.Log("J2534 : interface ouverte, identifiant " + Variables_globales.ulDeviceId.ToString(), false);
            ConnectEtape1 etape1 = new ConnectEtape1();
            NavigationService.Navigate(etape1);
        }

        #endregion
    }
}
