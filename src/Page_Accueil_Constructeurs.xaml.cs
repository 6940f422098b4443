/*
 * Lets the user pick a vehicle manufacturer and runs an update check in the background. On load,
 * Code_SQLite reads every row of the Constructeur_Parameter table into the shared
 * Variables_globales.List_Constr, and the list box is filled from it. The last saved manufacturer
 * is restored from the current user's registry and selected through Config_proprietes. Then a
 * worker thread reads two remote XML files, compares versions and may download and launch an
 * installer. The continue button saves the name to the registry and picks the next page from the
 * checkbox state and from a flag that the update check sets.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Xml;
using System.Data.SQLite;
using Microsoft.Win32;


namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Page_Accueil_Constructeurs.xaml
    /// </summary>
    public sealed partial class Page_Accueil_Constructeurs : Page
    {
        public string ImagePath;
        public string SecondaryText;

        /// <summary>
        /// Kept so Recherche_MAJ can see whether an earlier update check is still running and avoid
        /// starting a second one.
        /// </summary>
        Thread Variable_Thread_recherche_MAJ;

        /// <summary>
        /// Lets the worker thread hand a label update to Dispatcher.Invoke, because only the UI
        /// thread may touch the controls.
        /// </summary>
        private delegate void LabelUpdater(Control Control_, string Value_);

        public Page_Accueil_Constructeurs()
        {
            InitializeComponent();
        }

        private void Page_Accueil_Constructeurs_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends the running assembly version to the label's existing text; a null Content
            // gives just the version part.
            VersionLabel.Content = VersionLabel.Content?.ToString() + "   v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            ConstructeurListBox.Items.Clear();
            // Code_SQLite must fill List_Constr before the list box is filled below; if it fails,
            // the page goes to the error page and the rest of the setup is skipped.
            if (Code_SQLite())
            {
                Variables_globales.Ecriture("MSG - Lecture de la base de données OK", false);
            }
            else
            {
                Variables_globales.Ecriture("MSG - Lecture de la base de données NOK", false);
                Erreur_SQLite Page_ = new Erreur_SQLite();
                this.NavigationService.Navigate(Page_);
                return;
            }

            foreach (Variables_globales.Constructeur _Constr_ in Variables_globales.List_Constr)
            {
                ConstructeurListBox.Items.Add(_Constr_.Var_Constr_name);
            }

            // The restored selection is applied between BeginInit and EndInit, so the list box
            // gets it as one initialisation batch.
            ConstructeurListBox.BeginInit();

            // on va chercher la valeur en base de registre puis on met a jour les labels et la liste associée
            LoadRegistrySettings();
            // LoadRegistrySettings stores null when the value is missing and an empty string when
            // the key is missing, so IsNullOrEmpty covers both cases.
            if (String.IsNullOrEmpty(Variables_globales.V_Constructeur.Constructeur_name))
            {
                Variables_globales.Ecriture("MSG - Aucun constructeur en mémoire", false);
            }
            else
            {
                Variables_globales.Ecriture("MSG - Dernier constructeur utilisé : " + Variables_globales.V_Constructeur.Constructeur_name, false);
                // True makes Config_proprietes also set the list box selection to the matching
                // entry.
                Config_proprietes(Variables_globales.V_Constructeur.Constructeur_name, true);
            }
            ConstructeurListBox.EndInit();
            // Starts the background update check after the manufacturer list and selection are in
            // place.
            Config_proprietes_Required();
        }

        /// <summary>
        /// Target of the LabelUpdater delegate and run through Dispatcher.Invoke. The cast means
        /// the control passed in must be a Label.
        /// </summary>
        private void Affiche_en_fonction_label(Control Control_, string Value_)
        {
            Label Label_ = (Label)Control_;
            Label_.Content = Value_;
        }

        /// <summary>
        /// Each registry value is read in its own try block, so one failed read does not stop the
        /// others. A missing key makes OpenSubKey return null, GetValue then throws, and the field
        /// is set to an empty string.
        /// </summary>
        protected void LoadRegistrySettings()
        {
            RegistryKey UserRoot = Registry.CurrentUser;
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Constructeur_name = (string)Key_.GetValue("Constructeur");
            }
            catch
            {
                Variables_globales.V_Constructeur.Constructeur_name = string.Empty;
            }
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Vehicule_marque = (string)Key_.GetValue("Vehicule_marque");
            }
            catch
            {
                Variables_globales.V_Constructeur.Vehicule_marque = string.Empty;
            }
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Vehicule_famille = (string)Key_.GetValue("Vehicule_famille");
            }
            catch
            {
                Variables_globales.V_Constructeur.Vehicule_famille = string.Empty;
            }
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Vehicule_energie = (string)Key_.GetValue("Fuel_type");
            }
            catch
            {
                Variables_globales.V_Constructeur.Vehicule_energie = string.Empty;
            }
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Vehicule_boite = (string)Key_.GetValue("Boite_vitesse");
            }
            catch
            {
                Variables_globales.V_Constructeur.Vehicule_boite = string.Empty;
            }
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                Variables_globales.V_Constructeur.Vehicule_motorisation = (string)Key_.GetValue("Motorisation");
            }
            catch
            {
                Variables_globales.V_Constructeur.Vehicule_motorisation = string.Empty;
            }
        }

        /// <summary>
        /// Reads only the stored manufacturer name, with the same fallback to an empty string when
        /// the key cannot be opened.
        /// </summary>
        protected string ReadStoredValue()
        {
            RegistryKey UserRoot = Registry.CurrentUser;
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                return (string)Key_.GetValue("Constructeur");
            }
            catch
            {
                return string.Empty;
            }
        }

        // ------------------------------------------------
        // sauvegarder le nom du constructeur en base registre 
        // puis on modifie la variable gobale qui sera utilisée partout
        // ------------------------------------------------
        private void Button_Enregistrer_Click(object sender, RoutedEventArgs e)
        {
            RegistryKey UserRoot = Registry.CurrentUser;
            try
            {
                RegistryKey Key_ = UserRoot.OpenSubKey(@"SOFTWARE\ObdDiagScan", true);
                // Creates the key the first time, so the save also works when no settings have
                // been written yet. Only the manufacturer name is saved here.
                if (Key_ == null)
                {
                    Key_ = UserRoot.CreateSubKey(@"SOFTWARE\ObdDiagScan");
                }
                Key_.SetValue("Constructeur", Variables_globales.V_Constructeur.Constructeur_name);
                // The status text only changes on success. Errors are swallowed, and navigation
                // below goes ahead either way.
                StatusLabel.Content = "... Sauvegarde effectuée";
            }
            catch
            {
            }
            finally
            {
                UserRoot.Close();
            }
            Variables_globales.Ecriture("MSG - Nom du constructeur config venant de ScanOBD : " + Variables_globales.Constructeur_Soft_configuration.Var_Constr_name + "  - OBD-REQUIRED : " + Variables_globales.Constructeur_Soft_configuration.Required.ToString(), false);

            Variables_globales.Onglet_Connexion_a_utilise = true;

            // Config_proprietes sets the checkbox to both checked and enabled from the Required
            // flag, so it can only be checked for a manufacturer marked Required.
            if (AcceptCheckBox.IsChecked == true)
            {
                // The update check sets this flag to true when it finishes and to false when it
                // fails. When it is not true, a dialog asks the user first. Refusing clears the
                // saved vehicle details and goes to the main menu instead of the vehicle menu.
                if (Variables_globales.Liste_Constructeurs_connu == false)
                {
                    DialogOpenInternet Dialog_ = new DialogOpenInternet();
                    if (Dialog_.ShowDialog().Value == true)
                    {
                        MenuVehicle page_ = new MenuVehicle();
                        this.NavigationService.Navigate(page_);
                    }
                    else
                    {
                        DialogNoChoiceModel Dialog_2 = new DialogNoChoiceModel();
                        Dialog_2.ShowDialog();
                        Variables_globales.V_Constructeur.Vehicule_famille = "";
                        Variables_globales.V_Constructeur.Vehicule_energie = "";
                        Variables_globales.V_Constructeur.Vehicule_boite = "";
                        Variables_globales.V_Constructeur.Vehicule_marque = "";
                        Variables_globales.V_Constructeur.Vehicule_motorisation = "";
                        MenuPrincipal page_ = new MenuPrincipal();
                        this.NavigationService.Navigate(page_);
                    }
                }
                else
                {
                    MenuVehicle page_ = new MenuVehicle();
                    this.NavigationService.Navigate(page_);
                }
            }
            else
            {
                // Both branches only log. They differ in the message, and the code below runs the
                // same way.
                if (Variables_globales.Constructeur_Soft_configuration.Required == true)
                {
                    Variables_globales.Ecriture("MSG - OBD-REQUIRED et Required_line sont mis a TRUE");
                }
                else
                {
                    Variables_globales.Ecriture("MSG - OBD-REQUIRED et Required_line sont mis a FALSE");
                }
                // Clears the vehicle details so the main menu starts with only the manufacturer
                // name set.
                Variables_globales.V_Constructeur.Constructeur_name = Variables_globales.Constructeur_Soft_configuration.Var_Constr_name;
                Variables_globales.V_Constructeur.Vehicule_famille = "";
                Variables_globales.V_Constructeur.Vehicule_energie = "";
                Variables_globales.V_Constructeur.Vehicule_boite = "";
                Variables_globales.V_Constructeur.Vehicule_marque = "";
                Variables_globales.V_Constructeur.Vehicule_motorisation = "";
                MenuPrincipal page_ = new MenuPrincipal();
                this.NavigationService.Navigate(page_);
            }
        }

        private void Config_proprietes_Required()
        {
            Recherche_MAJ();
        }

        // modifie le label qui parle de l'état de recherche de maj de mise a jour
        // puis on recherche les MAJ sur le site internet ... 
        private void Recherche_MAJ()
        {
            // The label is set even when a check is already running. In that case the method
            // returns without starting a new thread.
            StatusLabel.Content = "Recherche mise a jour ...";
            if (Variable_Thread_recherche_MAJ != null)
            {
                if (Variable_Thread_recherche_MAJ.IsAlive)
                {
                    return;
                }
            }
            Variable_Thread_recherche_MAJ = new Thread(MAJ_moteur_recherche);
            Variable_Thread_recherche_MAJ.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It reads the version and installer URL from the first XML
        /// file and a second version from the other file. Any exception along the way, including a
        /// missing version that makes ToString fail, shows the failure status and clears
        /// Liste_Constructeurs_connu.
        /// </summary>
        private void MAJ_moteur_recherche()
        {
            LabelUpdater d_ld_MAJ = new LabelUpdater(Affiche_en_fonction_label);
            Version Version_internet = null;
            Variables_globales.Version_maj_soft = null;

            WebClient client = new WebClient();
            // Sets a user-agent header on a client that is not used to fetch the XML files, which
            // XmlTextReader loads by itself.
            client.Headers[HttpRequestHeader.UserAgent] = "MAJ_moteur";

            // recupere le lien de maj et télécharge en fonction de la version
            // la version en cours du soft est connu 

            string my_download_url = String.Empty;
            try
            {
                // ---------------------
                // lecture version 
                XmlTextReader xreadVersion = new XmlTextReader(@"https://updates.example/version.xml");
                xreadVersion.XmlResolver = null;
                xreadVersion.MoveToContent();
                string Element = String.Empty;
                // si content c'est du xml
                if (xreadVersion.NodeType == XmlNodeType.Element && xreadVersion.Name == "DonneesMaj")
                {
                    // Element remembers the name of the last opened element, and each text node is
                    // matched to it. Text inside an element named a_publier becomes the version,
                    // and text inside URL becomes the download address.
                    while (xreadVersion.Read())
                    {
                        if (xreadVersion.NodeType == XmlNodeType.Element)
                        {
                            Element = xreadVersion.Name;
                        }
                        else
                        {
                            if ((xreadVersion.NodeType == XmlNodeType.Text) && (xreadVersion.HasValue))
                            {
                                // cas ou l'on trouve la version 
                                if (Element == "a_publier")
                                {
                                    // Version parsing throws on text that is not a dotted number,
                                    // which ends in the catch block.
                                    Version_internet = new Version(xreadVersion.Value);
                                    continue;
                                }
                                if (Element == "URL")
                                {
                                    my_download_url = xreadVersion.Value;
                                }
                            }
                        }
                    }
                }
                // ---------------------
                // lecture lien URL 
                XmlTextReader xread_URL = new XmlTextReader(@"https://updates.example/obddiagscan.xml");
                xread_URL.XmlResolver = null;
                xread_URL.MoveToContent();
                Element = String.Empty;
                // si content c'est du xml
                if (xread_URL.NodeType == XmlNodeType.Element && xread_URL.Name == "OBD_URL")
                {
                    while (xread_URL.Read())
                    {
                        if (xread_URL.NodeType == XmlNodeType.Element)
                        {
                            Element = xread_URL.Name;
                        }
                        else
                        {
                            if ((xread_URL.NodeType == XmlNodeType.Text) && (xread_URL.HasValue))
                            {
                                if (Element == "a_publier")
                                {
                                    Variables_globales.Version_maj_soft = new Version(xread_URL.Value);
                                }
                            }
                        }
                    }
                }

                // Now, we have latest version of application here. Compare it with current version of application and update a user.
                Version _applicationCurrentVersion_ = Assembly.GetExecutingAssembly().GetName().Version;

                Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Recherche mise a jour ...");
                Variables_globales.Ecriture("Recherche mise a jour ...", false);
                Variables_globales.Ecriture("Version du réseau : " + Version_internet.ToString(), false);
                Variables_globales.Ecriture("Version du soft : " + Variables_globales.Version_maj_soft.ToString(), false);

                // Set only after both files were read and both versions logged, so it means the
                // check went through.
                Variables_globales.Liste_Constructeurs_connu = true;
                if (_applicationCurrentVersion_.CompareTo(Version_internet) < 0)
                {
                    // nouvelle version dispo
                    if (MessageBox.Show("Nouvelle version de ObdDiagScan trouvée ! télécharger ?", "Mise a jour disponible", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        WebClient _client_new_ = new WebClient();
                        // Both download handlers rebuild this same temp path, so the name has to
                        // stay the same in all three places.
                        string _destinasource = Path.GetTempPath() + @"ObdDiagScanPc.msi";
                        Uri download_url = new Uri(my_download_url);
                        _client_new_.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed_Handler);
                        _client_new_.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged_Handler);
                        // Returns at once. Progress and completion are reported through the two
                        // handlers attached above.
                        _client_new_.DownloadFileAsync(download_url, _destinasource);

                    }
                }
                else
                {
                    Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Versions a jour");
                }
            }
            catch (Exception)
            {
                Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Echec mise a jour");
                Variables_globales.Liste_Constructeurs_connu = false;
            }
        }

        private void Completed_Handler(object sender, AsyncCompletedEventArgs e)
        {
            LabelUpdater d_ld_MAJ = new LabelUpdater(Affiche_en_fonction_label);
            // A cancelled or failed download deletes the partial file, ignores any delete error
            // and stops there.
            if (e.Cancelled || e.Error != null)
            {
                Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Echec mise a jour");
                try
                {
                    File.Delete(Path.GetTempPath() + @"ObdDiagScanPc.msi");
                }
                catch
                {
                    ;
                }
                return;
            }
            Variables_globales.Ecriture("Download finished!", false);
            Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Téléchargement mis a jour");
            string _destinasource_ = Path.GetTempPath() + @"ObdDiagScanPc.msi";
            try
            {
                Application main_app;
                // Hands the downloaded installer to Process.Start, then clears the launch flag and
                // queues an application shutdown at Background priority on the UI dispatcher.
                Process.Start(_destinasource_);
                Variables_globales.v_Lance_Soft_ScanOBD = false;
                main_app = Application.Current;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => main_app.Shutdown()));
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(_destinasource_);
                }
                catch
                {
                    ;
                }
                MessageBox.Show("Impossible de debuter l'installation de la mise à jour automatiquement ! \n Téléchargez la mise à jour manuellement svp \n Option 'A Propos'", "Mise a jour", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ProgressChanged_Handler(object sender, DownloadProgressChangedEventArgs e)
        {
            LabelUpdater d_ld_MAJ = new LabelUpdater(Affiche_en_fonction_label);
            // Example: 512000 of 2048000 bytes gives 25.0, shown as "Téléchargement 25 %" after
            // truncation.
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            double Percent_Value = (bytesIn / totalBytes) * 100;
            Dispatcher.Invoke(d_ld_MAJ, StatusLabel, "Téléchargement " + Math.Truncate(Percent_Value).ToString() + " %");
        }

        // ---------------------------------------------
        // recherche le constructeur pour mettre a jour les labels
        // et les variables globales
        // ---------------------------------------------
        private void Config_proprietes(string Constructeur_name, bool enable_controll)
        {
            try
            {
                int Ptr_ = 0;
                while (String.Equals(Variables_globales.List_Constr[Ptr_].Var_Constr_name, Constructeur_name) == false)
                {
                    Ptr_++;
                }
                // The matching entry becomes the shared configuration that the continue button and
                // the checkbox rules read.
                Variables_globales.Constructeur_Soft_configuration = Variables_globales.List_Constr[Ptr_];
                AcceptCheckBox.IsChecked = Variables_globales.Constructeur_Soft_configuration.Required;
                AcceptCheckBox.IsEnabled = Variables_globales.Constructeur_Soft_configuration.Required;

                Variables_globales.V_Constructeur.Constructeur_name = Variables_globales.Constructeur_Soft_configuration.Var_Constr_name;
                StatusLabel.Content = "Nom sélectionné : " + Variables_globales.Constructeur_Soft_configuration.Var_Constr_name;
                ContinueButton.IsEnabled = true;
                if (enable_controll)
                {
                    ConstructeurListBox.SelectedIndex = Ptr_;
                }
                // With enable_controll false, the selection stays as the user made it and is only
                // scrolled into view.
                ConstructeurListBox.ScrollIntoView(ConstructeurListBox.SelectedItem);
            }
            catch
            {
                StatusLabel.Content = "Sélectionnez un constructeur ...";
                ContinueButton.IsEnabled = false;
            }

            // Built from whatever configuration is current, which after a failed lookup is the one
            // set earlier. An image that fails to load leaves the old picture in place.
            ImagePath = System.IO.Directory.GetCurrentDirectory() + @"\ressources\images_source\" + Variables_globales.Constructeur_Soft_configuration.Var_Constr_image_nom_fichier;
            try
            {
                System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagePath));
                ConstructeurImage.Source = bi;
            }
            catch
            {
                ;
            }
        }

        // ---------------------------------------------
        // lance une recherche pour affiche les (parametre) en variables globale en fonction de l'element selectionne
        // dans la liste (constructeur)
        // ---------------------------------------------
        private void ListBox_Constructeurs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null SelectedItem makes ToString throw, and the swallowed exception leaves the
                // page unchanged.
                string _name_ = ConstructeurListBox.SelectedItem.ToString();
                Config_proprietes(_name_, false);
            }
            catch
            {
                ;
            }
        }

        // ---------------------------------------------
        // pour la precharge de la liste des constructeurs
        // ---------------------------------------------
        private bool Code_SQLite()
        {
            bool result_ = false;
            try
            {
                Variables_globales.List_Constr.Clear();
                string connectionString = "Data Source=";
                Variables_globales.appPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // The database file is looked up under Variables_globales.appBasePath. The
                // connection and reader are kept in shared globals.
                Variables_globales.Sql_con = new System.Data.SQLite.SQLiteConnection(connectionString + Variables_globales.appBasePath + @"\ObdDiagScan.DataBase"); // Sqlite Database File
                Variables_globales.Sql_cmd = new System.Data.SQLite.SQLiteCommand();
                Variables_globales.Sql_cmd.CommandText = "SELECT * FROM Constructeur_Parameter"; // Query in Table
                Variables_globales.Sql_cmd.Connection = Variables_globales.Sql_con;

                Variables_globales.Sql_con.Open();
                Variables_globales.Sql_Data_Reader = Variables_globales.Sql_cmd.ExecuteReader();
                while (Variables_globales.Sql_Data_Reader.Read())
                {
                    Variables_globales.Constructeur constructeur_en_cours = new Variables_globales.Constructeur();
                    constructeur_en_cours.Var_Constr_name = Variables_globales.Sql_Data_Reader.GetString(Variables_globales.Sql_Data_Reader.GetOrdinal("Constructeur"));
                    constructeur_en_cours.Var_Constr_reg = Variables_globales.Sql_Data_Reader.GetString(Variables_globales.Sql_Data_Reader.GetOrdinal("reg_trame"));
                    constructeur_en_cours.Var_Constr_image_nom_fichier = Variables_globales.Sql_Data_Reader.GetString(Variables_globales.Sql_Data_Reader.GetOrdinal("image_nom_fichier"));
                    // The Required column decides whether the checkbox is checked and enabled for
                    // this manufacturer.
                    constructeur_en_cours.Required = Variables_globales.Sql_Data_Reader.GetBoolean(Variables_globales.Sql_Data_Reader.GetOrdinal("Required"));
                    Variables_globales.List_Constr.Add(constructeur_en_cours);
                }

                try
                {
                    // Sorts by name with String.Compare, then moves the entry named "Toyota" to
                    // the end. If no such entry exists, FindIndex gives -1, the indexer throws,
                    // and the list stays in sorted order.
                    Variables_globales.List_Constr.Sort(delegate (Variables_globales.Constructeur V1, Variables_globales.Constructeur V2) { return String.Compare(V1.Var_Constr_name, V2.Var_Constr_name); });
                    int Index_Toyota = Variables_globales.List_Constr.FindIndex(x => x.Var_Constr_name == "Toyota");
                    Variables_globales.Constructeur Toyota_ = Variables_globales.List_Constr[Index_Toyota];
                    Variables_globales.List_Constr.RemoveAt(Index_Toyota);
                    Variables_globales.List_Constr.Add(Toyota_);
                }
                catch
                {
                    ;
                }

                // Only the reader is closed here; the connection held in
                // Variables_globales.Sql_con stays open.
                Variables_globales.Sql_Data_Reader.Close();
                result_ = true;
            }
            catch
            {
                Variables_globales.Ecriture("ERR - Impossible de lire le fichier SQLite .DataBase", false);
                result_ = false;
            }

            return result_;
        }
    }
}
