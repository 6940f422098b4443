using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : Etape 4
    /// </summary>
    public partial class UsbEtape3 : Page
    {
        #region Public methods

        public UsbEtape3()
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
            // This step runs no check either. It navigates straight to UsbEtape4 and passes no
            // state to that page.
            UsbEtape4 etape4 = new UsbEtape4();
            NavigationService.Navigate(etape4);
        }

        #endregion
    }
}
