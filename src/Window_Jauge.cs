/*
 * Shows three dial gauges in a WPF window and drives them from colon-separated text messages. The
 * constructor stores a position offset from the main window and registers OnMessageReceived with
 * the ReportChannel. Window_Jauge_Loaded places the window and creates the three gauges, each in
 * its own Windows Forms host. After that, messages either set up a dial's title, scale and
 * coloured bands, or move its needle. A message that arrives before Loaded finds the gauge fields
 * still null, so it ends in the catch block.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdDiagScanWpf
{
    public sealed partial class Window_Jauge : Window
    {
        


        /// <summary>
        /// Null until Window_Jauge_Loaded runs. aquaGaugeUC pairs with TitleOne and the
        /// data1/data1l commands, aquaGaugeUC1 with TitleTwo and data2, and aquaGaugeUC2 with
        /// TitleThree and data3.
        /// </summary>
        WindowsFormsAquaGauge.AquaGaugeUserControl aquaGaugeUC;
        WindowsFormsAquaGauge.AquaGaugeUserControl aquaGaugeUC1;
        WindowsFormsAquaGauge.AquaGaugeUserControl aquaGaugeUC2;
        /// <summary>
        /// Computed in the constructor but applied only on Loaded.
        /// </summary>
        Point Position;
     


           public Window_Jauge(ReportChannel Windows_Main, Point MainWindows_Position)
        {
            InitializeComponent();
           
            
            // Places this window to the right of and slightly below the main window. For example,
            // a main window at (100, 50) gives (900, 127).
            Position.X = MainWindows_Position.X + 800;
            Position.Y = MainWindows_Position.Y + 77;
        
            // Wraps OnMessageReceived in a SetOtherHandler delegate and hands it to Windows_Main.
            // This handler is the window's only input path.
            Windows_Main.SendToOtherWindow(new ReportChannel.SetOtherHandler(OnMessageReceived));
        }






        //*************************************************************************************
        // evenement  pour alimentation jauge 
        //*************************************************************************************
        public void OnMessageReceived(object o, LogEventArgs e)
        {
            // Any failure leaves the rest of the handler unrun and shows the error box. This
            // covers a missing field, a non-numeric value or a gauge that is not yet created.
            try
            {

               
                // Messages have the form Administrateur:command:fields and are split on ':' and on
                // the line breaks the monitor puts between the set-up fields. Empty entries are
                // dropped, so "a::b" yields two fields and every later field shifts left by one.
                string[] Value = e.ToString().Split(new[] { ':', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Ignores messages whose first field is not Administrateur and messages that carry
                // no command.
                if (Value[0] != "Administrateur" | Value.Length < 2)
                {
                    return;
                }

                // Closing does not return, but a later branch cannot match because Value[1] is
                // already known.
                if (Value[1] == "Fermer_JAUGE")
                {
                    this.Close();
                }


                // Set-up layout: Value[2] is the title, [3] the dial caption, [4] the minimum, [5]
                // the maximum and [6] the division count. Numbers are parsed with the current
                // culture.
                if (Value[1] == "data1")
                {
                    
                 
                    TitleOne.Text = Value[2];
                    aquaGaugeUC.DialText = Value[3];
                    aquaGaugeUC.MinValue = (float)Convert.ToDouble(Value[4]);
                    aquaGaugeUC.MaxValue = (float)Convert.ToDouble(Value[5]);
                    aquaGaugeUC.NoOfDivisions = Convert.ToInt32(Value[6]);
                    // Splits the scale into thirds; band 1 covers the lowest third and band 2 the
                    // highest. For example, min 0 and max 6000 give a range of 2000, band 1 from 0
                    // to 2000 and band 2 from 4000 to 6000.
                    float range = (aquaGaugeUC.MaxValue - aquaGaugeUC.MinValue) / 3;
                    aquaGaugeUC.Threshold1Start = aquaGaugeUC.MinValue;
                    aquaGaugeUC.Threshold1Stop = aquaGaugeUC.MinValue + range;
                    aquaGaugeUC.Threshold2Start = aquaGaugeUC.MinValue + 2 * range; ;
                    aquaGaugeUC.Threshold2Stop = aquaGaugeUC.MaxValue;
                    // Parks the needle and the digital readout at the minimum until the first live
                    // value arrives.
                    aquaGaugeUC.Value = aquaGaugeUC.MinValue;
                    aquaGaugeUC.DigitalValue = aquaGaugeUC.Value;
                    aquaGaugeUC.Refresh();
                }

                // Same field layout and band split as data1, applied to the second gauge.
                if (Value[1] == "data2")
                {


                    TitleTwo.Text = Value[2];
                    aquaGaugeUC1.DialText = Value[3];
                    aquaGaugeUC1.MinValue = (float)Convert.ToDouble(Value[4]);
                    aquaGaugeUC1.MaxValue = (float)Convert.ToDouble(Value[5]);
                    aquaGaugeUC1.NoOfDivisions = Convert.ToInt32(Value[6]);
                    float range = (aquaGaugeUC1.MaxValue - aquaGaugeUC1.MinValue) / 3;
                    aquaGaugeUC1.Threshold1Start = aquaGaugeUC1.MinValue;
                    aquaGaugeUC1.Threshold1Stop = aquaGaugeUC1.MinValue + range;
                    aquaGaugeUC1.Threshold2Start = aquaGaugeUC1.MinValue + 2 * range; ;
                    aquaGaugeUC1.Threshold2Stop = aquaGaugeUC1.MaxValue;
                    aquaGaugeUC1.Value = aquaGaugeUC1.MinValue;
                    aquaGaugeUC1.DigitalValue = aquaGaugeUC1.Value;
                    aquaGaugeUC1.Refresh();
                }


                // Same field layout and band split as data1, applied to the third gauge.
                if (Value[1] == "data3")
                {


                    TitleThree.Text = Value[2];
                    aquaGaugeUC2.DialText = Value[3];
                    aquaGaugeUC2.MinValue = (float)Convert.ToDouble(Value[4]);
                    aquaGaugeUC2.MaxValue = (float)Convert.ToDouble(Value[5]);
                    aquaGaugeUC2.NoOfDivisions = Convert.ToInt32(Value[6]);
                    float range = (aquaGaugeUC2.MaxValue - aquaGaugeUC2.MinValue) / 3;
                    aquaGaugeUC2.Threshold1Start = aquaGaugeUC2.MinValue;
                    aquaGaugeUC2.Threshold1Stop = aquaGaugeUC2.MinValue + range;
                    aquaGaugeUC2.Threshold2Start = aquaGaugeUC2.MinValue + 2 * range; ;
                    aquaGaugeUC2.Threshold2Stop = aquaGaugeUC2.MaxValue;
                    aquaGaugeUC2.Value = aquaGaugeUC2.MinValue;
                    aquaGaugeUC2.DigitalValue = aquaGaugeUC2.Value;
                    aquaGaugeUC2.Refresh();
                }
                // Live update: Value[2] becomes both the needle position and the digital readout.
                if (Value[1] == "data1l")
                {
                    aquaGaugeUC.Value = (float)Convert.ToDouble(Value[2]);
                    aquaGaugeUC.DigitalValue = aquaGaugeUC.Value;
        
                }

                if (Value[1] == "data2l")
                {
                    aquaGaugeUC1.Value = (float)Convert.ToDouble(Value[2]);
                    aquaGaugeUC1.DigitalValue = aquaGaugeUC1.Value;
            
                }

                if (Value[1] == "data3l")
                {
                    aquaGaugeUC2.Value = (float)Convert.ToDouble(Value[2]);
                    aquaGaugeUC2.DigitalValue = aquaGaugeUC2.Value;
          
                }

            }
            catch
            {
                Variables_globales.BoiteMessage("Une_erreur_s_est_produite_2", false);
            }


        }




        void Window_Jauge_Loaded(object sender, RoutedEventArgs e)
        {

            this.Left = Position.X;
            this.Top = Position.Y;
            // A Windows Forms control can only sit in a WPF panel through a host, so each gauge
            // gets its own.
            System.Windows.Forms.Integration.WindowsFormsHost iop1 = new System.Windows.Forms.Integration.WindowsFormsHost();
            System.Windows.Forms.Integration.WindowsFormsHost iop2 = new System.Windows.Forms.Integration.WindowsFormsHost();
            System.Windows.Forms.Integration.WindowsFormsHost iop3 = new System.Windows.Forms.Integration.WindowsFormsHost();

            aquaGaugeUC = new WindowsFormsAquaGauge.AquaGaugeUserControl();
            aquaGaugeUC1 = new WindowsFormsAquaGauge.AquaGaugeUserControl();
            aquaGaugeUC2 = new WindowsFormsAquaGauge.AquaGaugeUserControl();

            iop1.Child = aquaGaugeUC;
            iop2.Child = aquaGaugeUC1;
            iop3.Child = aquaGaugeUC2;
            // GaugeHostOne, GaugeHostTwo and GaugeHostThree are panels declared in the window's
            // markup. Adding the hosts here makes the gauges visible.
            GaugeHostOne.Children.Add(iop1);
            GaugeHostTwo.Children.Add(iop2);
            GaugeHostThree.Children.Add(iop3);


        }




    }
}
