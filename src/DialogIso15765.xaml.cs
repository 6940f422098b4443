/*
 * Information window that closes with a true result when OK is clicked.
 */
using System.Management;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogIso15765.xaml
    /// </summary>
    public sealed partial class DialogIso15765 : Window
    {
        public DialogIso15765()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
