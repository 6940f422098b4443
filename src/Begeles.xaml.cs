/*
 * Lists the entries of Variables_globales.listeDesAddES in a Windows Forms grid hosted inside the
 * WPF page and lets the user pick one. Page_Loaded builds and fills the grid, and Page_SizeChanged
 * keeps it fitted to contentGrid. Button_Click stores the picked entry in Variables_globales,
 * appends a report item describing the whole list and navigates back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Management;
using WindowsFormsDataGridView;
using System.Windows.Forms.Integration;


namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for ConnectSelectEcu.xaml
    /// </summary>
    public sealed partial class ConnectSelectEcu : Page
    {
        /// <summary>
        /// Created in Page_Loaded and then read by Button_Click and Page_SizeChanged, so it is null
        /// until the page has loaded.
        /// </summary>
        UserControlDataGridView gridViewEcu;

        public ConnectSelectEcu()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------
        // Page loaded
        //------------------------------------------------------------
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            WindowsFormsHost host = new WindowsFormsHost();

            string[] ColumEcu = new string[] { Localizer.ge(617555984), Localizer.ge(617555992), Localizer.ge(617555982) };
            int[] ColumWidths = new int[] { 15, 35, 50 };

            gridViewEcu = new UserControlDataGridView(ColumEcu, ColumWidths);
            gridViewEcu.Location = new System.Drawing.Point(10, 10);
            // The grid fills contentGrid less 10 pixels on each side: with an ActualWidth of 800
            // the grid is 780 wide and placed at x = 10.
            gridViewEcu.Width = Convert.ToInt16(contentGrid.ActualWidth) - 20;
            gridViewEcu.Height = Convert.ToInt16(contentGrid.ActualHeight) - 20;
            gridViewEcu.ResizeColum();

            int comptEcu = 0;
            foreach (String ecu in Variables_globales.listeDesAddES)
            {
                // The counter rises before it is used, so rows are numbered from 1: a list of
                // three entries gives 1, 2 and 3.
                comptEcu++;
                string[] row = new string[3];
                row[0] = comptEcu.ToString();
                row[1] = ecu;
                // An entry equal to any of three localized strings gets one label in the third
                // column, and every other entry gets a second label.
                if (ecu == Localizer.ge(617556092) | ecu == Localizer.ge(617556074) | ecu == Localizer.ge(617556049))
                {
                    row[2] = Localizer.ge(617556056);
                }
                else
                {
                    row[2] = Localizer.ge(617556407);
                }
                gridViewEcu.AddRow(row);
            }
            host.Child = gridViewEcu;
            contentGrid.Children.Add(host);
        }

		
		//-------------------------------------------------------------
		// Selection ECU valid
		//-------------------------------------------------------------
		private void Button_Click(object sender, RoutedEventArgs e)
		{
            string[] selected = gridViewEcu.GetSelectedRow;
			// When the selected row's second column is null or empty, nothing is stored and the
			// page stays open.
			if (string.IsNullOrEmpty(selected[1])) 
			{
				MessageBox.Show(Localizer.ge(617556371),Localizer.ge(617555875), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			
			Variables_globales.choixDeladdressValue = selected[1];
			Variables_globales.writeInTrace(Localizer.ge(617556478));
			Variables_globales.writeInTrace(Localizer.ge(617556440) + selected[1] + Localizer.ge(617556279));
			Variables_globales.writeInTrace(Localizer.ge(617556478));
			Variables_globales.manualAddrChoice = true;

            ReportItem reportItem1 = new ReportItem();
            reportItem1.Titre = Localizer.ge(617556287);
            reportItem1.ListeDesObjets = new List<object> { };
            reportItem1.ListeDesObjets.Add(Localizer.ge(617556225));
            // The report table rebuilds the whole list with one row per entry, numbered from 1,
            // using the same three-way test as the grid, though a match takes its label from a
            // different localized string than in Page_Loaded.
            String[,] valArray = new String[Variables_globales.listeDesAddES.Count, 3];
            for (int i = 0; i < Variables_globales.listeDesAddES.Count; i++)
            {
                valArray[i, 0] = Convert.ToString(i + 1);
                valArray[i, 1] = Variables_globales.listeDesAddES[i];
                if ((Variables_globales.listeDesAddES[i] == Localizer.ge(617556092) | Variables_globales.listeDesAddES[i] == Localizer.ge(617556074) | Variables_globales.listeDesAddES[i] == Localizer.ge(617556049)))
                {
                    valArray[i, 2] = Localizer.ge(617556295);
                }
                else
                {
                    valArray[i, 2] = Localizer.ge(617556407);
                }
            }
            // The report item holds, in order, a heading string, the n-by-3 table and a line that
            // ends with the chosen entry.
            reportItem1.ListeDesObjets.Add(valArray);
            reportItem1.ListeDesObjets.Add(Localizer.ge(617556670) + Variables_globales.choixDeladdressValue);
            Variables_globales.gClassReport.ListeReportItem.Add(reportItem1);

            NavigationService.GoBack();
		}
		
		//-------------------------------------------------------------
		// Resizing
		//-------------------------------------------------------------
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any exception, such as when this fires before Page_Loaded has created gridViewEcu,
            // is discarded, and the grid keeps its last size.
            try
            {
                gridViewEcu.Width = Convert.ToInt16(contentGrid.ActualWidth) - 20;
                gridViewEcu.Height = Convert.ToInt16(contentGrid.ActualHeight) - 20;
                gridViewEcu.ResizeColum();
            }
            catch (Exception)
            {
            }
        }
		
    }
}
