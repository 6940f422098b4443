using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : Etape 3
    /// </summary>
    public partial class UsbEtape2 : Page
    {
        #region Public methods

        public UsbEtape2()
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
            // This step runs no check. The button only moves on, because the chosen port is
            // already stored in Variables_globales.
            UsbEtape3 etape3 = new UsbEtape3();
            NavigationService.Navigate(etape3);
        }

        #endregion
    }
}
