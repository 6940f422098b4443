using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Page : Bluetooth, étape 1
    /// </summary>
    public partial class BluetoothEtape0 : Page
    {
        #region Public methods

        public BluetoothEtape0()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Passe à la recherche du port Bluetooth
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            BluetoothEtape1 etape1 = new BluetoothEtape1();
            NavigationService.Navigate(etape1);
        }

        #endregion
    }
}
