/*
 * Shows the about page: once InitializeComponent has built VersionLabel, the constructor writes
 * "Version " followed by the executing assembly's version into it.
 */
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour A_Propos.xaml
    /// </summary>
    public sealed partial class A_Propos : Page
    {
        public A_Propos()
        {
            this.InitializeComponent();
            VersionLabel.Content = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
