/*
 * Lets the user pick an entry from Variables_globales.listeDesConstructeurs and confirm it.
 * Window_Loaded fills the list box with each entry's alias in list order, so a list-box index is
 * also a list index. A selection stores that entry in Variables_globales.constructeur and enables
 * the confirm button. Confirming writes a framed message built from Variables_globales.brand to
 * the trace and closes with true.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Interaction logic for Dialog_Choix_Constructeur.xaml
    /// </summary>
    public sealed partial class Dialog_Choix_Constructeur : Window
    {
        public Dialog_Choix_Constructeur()
        {
            InitializeComponent();
        }

        //------------------------------------------------------
        // validation constructeur
        //------------------------------------------------------
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Trace
            string message = Localizer.ge(617557298) + Variables_globales.brand.ToString() + Localizer.ge(617557270);
            string bar = string.Empty;
            // Repeats the string that ends the message until the bar is at least as long as the
            // message.
            for (; bar.Length < message.Length; bar += Localizer.ge(617557270)) ;
            // The same bar is written before and after the message so that it is framed in the
            // trace.
            Variables_globales.writeInTrace(bar);
            Variables_globales.writeInTrace(message);
            Variables_globales.writeInTrace(bar);

            DialogResult = true;
        }

        //------------------------------------------------------
        // choix constructeur
        //------------------------------------------------------
        private void ListBoxConstructeur_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int i = constructorList.SelectedIndex;
            // SelectedIndex maps straight to listeDesConstructeurs because Window_Loaded added the
            // aliases in the same order.
            Variables_globales.constructeur = Variables_globales.listeDesConstructeurs[i];
            // The confirm button becomes usable only after a first selection has set constructeur.
            confirmButton.IsEnabled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (Variables_globales.Constructeur row in Variables_globales.listeDesConstructeurs)
            {
                constructorList.Items.Add(row.constructeurAlias);
            }
        }
    }
}
