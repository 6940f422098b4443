/*
 * Shows three gauges in a WPF window and drives them from text messages raised by the main
 * window's gauge event. Each message is split on colons: CONFIG messages set a gauge's title, dial
 * text, range, divisions and two threshold bands, MAJ messages set a gauge's needle and digital
 * value, and FERME closes the window. The Windows Forms gauge controls are created and hosted only
 * when the window has loaded, so messages that arrive earlier reach null fields and are caught and
 * logged.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Window_Jauge.xaml
    /// </summary>
    public sealed partial class Window_Jauge : Window
    {
        /// <summary>
        /// Gauge controls held for updates; they stay null until Window_Loaded creates them.
        /// </summary>
        private WindowsFormsAquaGauge.AquaGaugeUserControl jauge1;
        private WindowsFormsAquaGauge.AquaGaugeUserControl jauge2;
        private WindowsFormsAquaGauge.AquaGaugeUserControl jauge3;

        /// <summary>
        /// Screen position applied in Window_Loaded, offset from the position passed to the
        /// constructor.
        /// </summary>
        private System.Windows.Point PosWin;

        public Window_Jauge(MainWindow Maitre, Point PosFen)
        {
            this.InitializeComponent();

            // For example, PosFen (100, 50) places the window at (900, 127).
            this.PosWin.X = PosFen.X + 800;
            this.PosWin.Y = PosFen.Y + 77;

            // From here on, every gauge message raised by the main window is delivered to
            // Affiche_Jauge.
            Maitre.Evenement_AfficheJauge += new MainWindow.AfficheJauge_Handler(Affiche_Jauge);
        }

        /// <summary>
        /// Missing fields, unparsable numbers or a gauge not yet created all throw inside the try
        /// and end as a single journal line.
        /// </summary>
        public void Affiche_Jauge(object sender, ValeurJauge VJ)
        {
            try
            {
                // Empty entries are removed, so "JAUGE::MAJ_J1:12" gives the same fields as
                // "JAUGE:MAJ_J1:12".
                string[] param = VJ.ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (param[0] != "JAUGE" || param.Length < 2)
                    return;

                if (param[1] == "FERME")
                    this.Close();

                // Expected fields after the command: label text, dial text, minimum, maximum,
                // division count. Numbers are parsed with the current culture's decimal separator.
                if (param[1] == "CONFIG_J1")
                {
                    this.Text_Jauge1.Text = param[2];
                    this.jauge1.DialText = param[3];
                    this.jauge1.MinValue = (float)Convert.ToDouble(param[4]);
                    this.jauge1.MaxValue = (float)Convert.ToDouble(param[5]);
                    this.jauge1.NoOfDivisions = Convert.ToInt32(param[6]);
                    // Splits the range into thirds so that the first band covers the lowest third
                    // and the second band the highest third. For example, min 0 and max 90 give
                    // delta 30, bands 0 to 30 and 60 to 90.
                    float delta = (this.jauge1.MaxValue - this.jauge1.MinValue) / 3.0f;
                    this.jauge1.Threshold1Start = this.jauge1.MinValue;
                    this.jauge1.Threshold1Stop = this.jauge1.MinValue + delta;
                    this.jauge1.Threshold2Start = this.jauge1.MinValue + 2.0f * delta;
                    this.jauge1.Threshold2Stop = this.jauge1.MaxValue;

                    // Each reconfiguration moves the needle and digital readout back to the new
                    // minimum before the redraw.
                    this.jauge1.Value = this.jauge1.MinValue;
                    this.jauge1.DigitalValue = this.jauge1.Value;
                    this.jauge1.Refresh();
                }

                if (param[1] == "CONFIG_J2")
                {
                    this.Text_Jauge2.Text = param[2];
                    this.jauge2.DialText = param[3];
                    this.jauge2.MinValue = (float)Convert.ToDouble(param[4]);
                    this.jauge2.MaxValue = (float)Convert.ToDouble(param[5]);
                    this.jauge2.NoOfDivisions = Convert.ToInt32(param[6]);
                    float delta = (this.jauge2.MaxValue - this.jauge2.MinValue) / 3.0f;
                    this.jauge2.Threshold1Start = this.jauge2.MinValue;
                    this.jauge2.Threshold1Stop = this.jauge2.MinValue + delta;
                    this.jauge2.Threshold2Start = this.jauge2.MinValue + 2.0f * delta;
                    this.jauge2.Threshold2Stop = this.jauge2.MaxValue;

                    this.jauge2.Value = this.jauge2.MinValue;
                    this.jauge2.DigitalValue = this.jauge2.Value;
                    this.jauge2.Refresh();
                }

                if (param[1] == "CONFIG_J3")
                {
                    this.Text_Jauge3.Text = param[2];
                    this.jauge3.DialText = param[3];
                    this.jauge3.MinValue = (float)Convert.ToDouble(param[4]);
                    this.jauge3.MaxValue = (float)Convert.ToDouble(param[5]);
                    this.jauge3.NoOfDivisions = Convert.ToInt32(param[6]);
                    float delta = (this.jauge3.MaxValue - this.jauge3.MinValue) / 3.0f;
                    this.jauge3.Threshold1Start = this.jauge3.MinValue;
                    this.jauge3.Threshold1Stop = this.jauge3.MinValue + delta;
                    this.jauge3.Threshold2Start = this.jauge3.MinValue + 2.0f * delta;
                    this.jauge3.Threshold2Stop = this.jauge3.MaxValue;

                    this.jauge3.Value = this.jauge3.MinValue;
                    this.jauge3.DigitalValue = this.jauge3.Value;
                    this.jauge3.Refresh();
                }

                // Field 2 is the new reading. Unlike the CONFIG branches, no Refresh call follows
                // here.
                if (param[1] == "MAJ_J1")
                {
                    this.jauge1.Value = (float)Convert.ToDouble(param[2]); // Valeur à afficher
                    this.jauge1.DigitalValue = this.jauge1.Value;
                }

                if (param[1] == "MAJ_J2")
                {
                    this.jauge2.Value = (float)Convert.ToDouble(param[2]); // Valeur à afficher
                    this.jauge2.DigitalValue = this.jauge2.Value;
                }

                if (param[1] == "MAJ_J3")
                {
                    this.jauge3.Value = (float)Convert.ToDouble(param[2]); // Valeur à afficher
                    this.jauge3.DigitalValue = this.jauge3.Value;
                }
            }
            catch { Journal.Ecrit("-> Window_Jauge:: Affiche_Jauge(object sender, MyTp vp): erreur"); }
        }

        /// <summary>
        /// Each gauge is a Windows Forms control, so it is wrapped in a WindowsFormsHost before it
        /// is added to its grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Left = this.PosWin.X;
            this.Top = this.PosWin.Y;

            WindowsFormsHost Host1 = new WindowsFormsHost();
            WindowsFormsHost Host2 = new WindowsFormsHost();
            WindowsFormsHost Host3 = new WindowsFormsHost();

            this.jauge1 = new WindowsFormsAquaGauge.AquaGaugeUserControl();
            this.jauge2 = new WindowsFormsAquaGauge.AquaGaugeUserControl();
            this.jauge3 = new WindowsFormsAquaGauge.AquaGaugeUserControl();

            Host1.Child = jauge1;
            Host2.Child = jauge2;
            Host3.Child = jauge3;

            this.jauge1_Grid.Children.Add(Host1);
            this.jauge2_Grid.Children.Add(Host2);
            this.jauge3_Grid.Children.Add(Host3);
        }
    }
}
