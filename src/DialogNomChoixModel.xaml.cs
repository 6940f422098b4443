/*
 * Message window, DialogNoChoiceModel, that closes with a true result when OK is clicked.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for DialogNoChoiceModel.xaml
    /// </summary>
    public sealed partial class DialogNoChoiceModel : Window
    {
        public DialogNoChoiceModel()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
