/*
 * Start page where the user picks a car manufacturer and where the application checks for its own
 * updates. On load, manufacturers are read from a SQLite file next to the executable into
 * Base.Liste_marques and shown in a list box, and the one saved under HKCU\Software\ObdDiagScan2
 * is preselected; choosing a row sets Base.Constructeur_en_cours and shows its logo. The Next
 * button can save that choice to the registry and then navigates to Page_Accueil. After loading,
 * the registry value updateStatu and a DialogUpdate decide whether a background thread reads a web
 * page for the latest version and installer URL, downloads the installer to the temp folder and
 * runs it before shutting the application down.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using HtmlAgilityPack;

// gestion des langues  
using System.Reflection;
using System.Resources;

using System.ComponentModel;
using Microsoft.Win32;

// base de donnees
using System.Data.SQLite;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour Page_Accueil_Constructeurs.xaml
    /// </summary>
    public sealed partial class Page_Accueil_Constructeurs : Page
    {

        /// <summary>
        /// Full path of the logo last shown by SetComboBox, built from the working directory's
        /// images folder.
        /// </summary>
        public string adresse_image;
        public string ol;

        /// <summary>
        /// Worker thread running CheckUpdateEnCours; CheckUpdate keeps it so a second check is not
        /// started while one is still alive.
        /// </summary>
        private System.Threading.Thread threadCheckUpdate;

        private delegate bool SetControlPropertyThreadSafeDelegateBool(bool valeur);
        /// <summary>
        /// Signature of AfficherValeurLabel, used with Dispatcher.Invoke so worker-thread code can
        /// change a label on the UI thread.
        /// </summary>
        private delegate void SetControlPropertyThreadSafeDelegateLabel(System.Windows.Controls.Control LabelObjet, string value);

        /// <summary>
        /// creer l'ihm
        /// charger la liste des constructeurs
        /// </summary>
        public Page_Accueil_Constructeurs()
        {
            // Only builds the XAML controls; the manufacturer list is filled later in Page_Loaded.
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// Order matters: the database must load before the list is filled, and the list must be
        /// filled before SetComboBox searches Base.Liste_marques for the saved name.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)    // chargement de la page
        {
            // recuperer liste des constructeurs
            // On vide la liste avant
            listbox_constructeur.Items.Clear();
            string nom_constructeur;

            // acces base sqlite existe
            if (ChargerConstructeursDb() == true)
            {
                // Success only writes a trace line; nothing is shown to the user here.
                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.CONSTRUCTEUR_CARTO), false);
            }
            else
            {   // Fichier manquant ou vide    
                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.SQLITE_ERROR), false);

                // Without the database the page cannot work, so it hands over to the Erreur_SQLite
                // page and returns before the list or update check runs.
                Erreur_SQLite Message = new Erreur_SQLite();
                NavigationService.Navigate(Message);
                return;
            }

            // Remplissage liste
            foreach (Base.Marque marque in Base.Liste_marques)     
            {
                // Items are the plain manufacturer strings, which is why the selection handler can
                // use SelectedItem.ToString() as the lookup key.
                listbox_constructeur.Items.Add(marque.Constructeur);
            }

            // recuperer constructeur en cours dans le fichier de conf
            nom_constructeur = LireConstructeurCourant();
            // Covers both an empty string from a registry failure and null when the key exists but
            // has no "constructeur" value.
            if (String.IsNullOrEmpty(nom_constructeur))
            {
                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.SELECT_MANUFACTUTER), false);
            }
            else
            {
                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.CURRENT_MANUFACTURER) + nom_constructeur, false);

                // Passing true makes SetComboBox select the row itself, since nothing in the list
                // is selected yet.
                SetComboBox(nom_constructeur, true);
            }

            VerifierUpdate();
        }

        /// <summary>
        /// Assumes the control really is a Label; another control type would make the cast yield
        /// null and throw.
        /// </summary>
        private void AfficherValeurLabel(System.Windows.Controls.Control LabelObjet, string value)    
        {           // Modification du label
            (LabelObjet as System.Windows.Controls.Label).Content = value;
        }

        /// <summary>
        /// Returns the manufacturer name saved by the Next button, or an empty string when it
        /// cannot be read.
        /// </summary>
        protected string LireConstructeurCourant() // recuperation constructeur courant
        {
            const string subkey = "Software\\ObdDiagScan2";

            RegistryKey hkcu;
            hkcu = Registry.CurrentUser;

            try
            {
                // OpenSubKey returns null when the key does not exist, so the chained GetValue
                // throws and the catch turns that into an empty string.
                string valeur = (string)hkcu.OpenSubKey(subkey, true).GetValue("constructeur");
                return valeur;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the current choice only when the "don't show" box is ticked, then always moves on
        /// to Page_Accueil.
        /// </summary>
        private void Button_Suivant_Click(object sender, RoutedEventArgs e)
        {
            // enregistrer le constructeur en cours
            const string subkey = "Software\\ObdDiagScan2";
            RegistryKey hkcu;
            hkcu = Registry.CurrentUser;
            if (checkbox_dontshow.IsChecked == true)
            {
                try
                {
                    // The key is opened writable and created when missing, so the first save also
                    // works on a machine that never ran the program.
                    RegistryKey DontShow = hkcu.OpenSubKey(subkey, true);
                    if (DontShow == null)
                        DontShow = hkcu.CreateSubKey(subkey);

                    // Valeur est cree ou ecrase si elle existe
                    DontShow.SetValue("constructeur", Base.Constructeur_en_cours.Constructeur);
                    // Any registry failure is swallowed, so this status text appears only when the
                    // value was written.
                    label_statu.Content = Langue.getLanguageString((int)Langue.index.CARTO_LOADED);
                }
                catch
                {
                }
                finally
                {
                    hkcu.Close();
                }
            }

            // Relies on Base.Constructeur_en_cours having been set by SetComboBox; the button is
            // enabled only after a successful lookup.
            Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.CHOICE) + Base.Constructeur_en_cours.Constructeur, false);

            // aller afficher les badges
            Page_Accueil Page_Accueil = new Page_Accueil();
            NavigationService.Navigate(Page_Accueil);
        }

        /// <summary>
        /// Decides from the registry value updateStatu, possibly after asking through DialogUpdate,
        /// whether to start CheckUpdate.
        /// </summary>
        private void VerifierUpdate()
        {
            // Same temp path that CheckUpdateEnCours downloads to, so an installer left from an
            // earlier run is removed at each start.
            string Source = Path.GetTempPath() + "obddiagscanupdate.msi";
            // on recupere le fichier de maj pour l'effacer
            try
            {
                System.IO.File.Delete(Source);
            }
            catch
            {

            }

            // maj ou pas ?
            const string subkey = "Software\\ObdDiagScan2";

            RegistryKey hkcu;
            hkcu = Registry.CurrentUser;

            string valeur = string.Empty;
            // lecture si maj a eu lieu
            try
            {
                // A missing key throws and leaves valeur empty; a missing value becomes an empty
                // string through Convert.ToString, so both fall through to the dialog.
                valeur = System.Convert.ToString(hkcu.OpenSubKey(subkey, true).GetValue("updateStatu"));
            }
            catch
            {

            }

            // "non" skips the check without asking; "erreur" retries at once; any other value,
            // including empty, goes on to ask the user.
            switch (valeur)
            {
                case "non":
                    Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATE_CANCEL), false);
                    return;

                case "erreur":
                    Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATE_ERROR), false);
                    CheckUpdate();
                    return;
            }

            // sinon
            Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.VERIFY_UPDATE), false);
            DialogUpdate DialogAskMaj = new DialogUpdate();
            // Shown modally, so the registry is read again only after the dialog closes and has
            // presumably written its answer.
            DialogAskMaj.ShowDialog();

            // retour de popup lecture si maj doit etre faite
            try
            {
                valeur = System.Convert.ToString(hkcu.OpenSubKey(subkey, true).GetValue("updateStatu"));
                // Second decision: "non" and "attente" stop, "erreur" and "maj" start the web
                // check, anything else only writes a trace.
                switch (valeur)
                {
                    case "non":
                        Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATE_CANCEL), false);
                        return;
                    case "attente":
                        Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATE_ONGOING), false);
                        return;
                    case "erreur":
                        Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATE_ERROR), false);
                        CheckUpdate();
                        return;

                    case "maj":
                        Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.UPDATING), false);
                        CheckUpdate();
                        return;
                    default:
                        Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.ELSE), false);
                        break;
                }
            }
            catch
            {

            }

        }

        // verifier dispo maj
        private void CheckUpdate()
        {

            // The status text is set even when a check is already running, so repeated calls only
            // refresh the label.
            label_statu.Content = Langue.getLanguageString((int)Langue.index.WAIT_CHECKING);

            // At most one check thread runs at a time; a finished thread is replaced by a new one.
            if ((threadCheckUpdate != null) && threadCheckUpdate.IsAlive)
            {
                return;
            }

            threadCheckUpdate = new System.Threading.Thread(new System.Threading.ThreadStart(CheckUpdateEnCours));
            threadCheckUpdate.Start();
        }

        // thread verif maj
        private void CheckUpdateEnCours()
        {
            // Runs on the worker thread, so every label change below goes through this delegate
            // and Dispatcher.Invoke.
            SetControlPropertyThreadSafeDelegateLabel ptrSetControlPropertyThreadSafeDelegateLabel = new SetControlPropertyThreadSafeDelegateLabel(AfficherValeurLabel);
            System.Version versionWeb = null;

            WebClient wc = new WebClient();
            // The request carries a fixed User-Agent header on the page download.
            wc.Headers[HttpRequestHeader.UserAgent] = "DemoOBD";

            try
            {
                // recuperer information fichier txt
                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                // The update page is parsed as HTML; its elements with ids new_version and
                // update_url carry the data.
                doc.Load(wc.OpenRead(Output.Settings.urlWebSiteObdDiagScanUpdate));

                // A missing element or a text that is not a version makes this throw, which ends
                // in the "no update available" status.
                versionWeb = new Version(doc.GetElementbyId("new_version").InnerText);
                string url = doc.GetElementbyId("update_url").InnerText;

                // Retrieve the version number of the current assembly.
                System.Version versionCourante = Assembly.GetExecutingAssembly().GetName().Version;

                this.Dispatcher.Invoke(
                ptrSetControlPropertyThreadSafeDelegateLabel,
                new object[] { label_statu, Langue.getLanguageString((int)Langue.index.VERIFIED) });

                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.VERIFIED), false);
                Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.WEB_VERSION) + versionWeb.ToString(), false);

                if (versionCourante.CompareTo(versionWeb) < 0)
                {
                    if (MessageBox.Show(Langue.getLanguageString((int)Langue.index.NEW_UPDATE), Langue.getLanguageString((int)Langue.index.NEW_UPDATE_TITRE), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // A fresh client receives the handlers; the download is asynchronous, so
                        // this thread ends and the results arrive in the two handlers below.
                        wc = new WebClient();

                        string Source = Path.GetTempPath() + "obddiagscanupdate.msi";
                        Uri uri = new Uri(url);

                        wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                        wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                        wc.DownloadFileAsync(uri, Source);
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(
                    ptrSetControlPropertyThreadSafeDelegateLabel,
                    new object[] { label_statu, Langue.getLanguageString((int)Langue.index.UP_TO_DATE) });
                }

            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(
                ptrSetControlPropertyThreadSafeDelegateLabel,
                new object[] { label_statu, Langue.getLanguageString((int)Langue.index.NO_UPDATE_AVALIABLE) });
            }

        }

        // fin thread
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled or failed download may leave a partial file, so it is deleted before the
            // error message.
            if (e.Cancelled || e.Error != null)
            {
                try
                {
                    System.IO.File.Delete(Path.GetTempPath() + "obddiagscanupdate.msi");
                }
                catch
                {

                }

                MessageBox.Show(Langue.getLanguageString((int)Langue.index.DOWNLOAD_ERREUR), Langue.getLanguageString((int)Langue.index.WHOOPS), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            SetControlPropertyThreadSafeDelegateLabel ptrSetControlPropertyThreadSafeDelegateLabel = new SetControlPropertyThreadSafeDelegateLabel(AfficherValeurLabel);

            Base.Enregistrer_Trace(Langue.getLanguageString((int)Langue.index.DOWNLOAD_WAIT), false);

            this.Dispatcher.Invoke(
            ptrSetControlPropertyThreadSafeDelegateLabel,
            new object[] { label_statu, Langue.getLanguageString((int)Langue.index.DOWNLOAD_OK) });

            // Same temp path as the download target used in CheckUpdateEnCours.
            string nom_fichier = Path.GetTempPath() + "obddiagscanupdate.msi";

            try
            {
                // lancement de l'exe
                System.Diagnostics.Process.Start(nom_fichier);

                // The installer is started first; the application then shuts down at background
                // priority so the running program does not stay open during the install.
                Base.ExitProgram = false;
                Application Appli = System.Windows.Application.Current;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Appli is captured before the queued action runs; when there is no current
                    // Application, only Base.ExitProgram is set for other code to act on.
                    if (Appli != null)
                        Appli.Shutdown();  // on ferme l'appli avant de relancer la nouvelle
                    else
                        Base.ExitProgram = true;
                }));
            }
            catch (Exception)
            {
                // If the installer cannot be started, the downloaded file is removed so the next
                // start does not find it.
                try
                {
                    System.IO.File.Delete(nom_fichier);
                }
                catch
                {

                }

                MessageBox.Show(Langue.getLanguageString((int)Langue.index.DOWNLOAD_ERREUR), Langue.getLanguageString((int)Langue.index.WHOOPS), MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            SetControlPropertyThreadSafeDelegateLabel ptrSetControlPropertyThreadSafeDelegateLabel = new SetControlPropertyThreadSafeDelegateLabel(AfficherValeurLabel);

            // Bytes are turned into doubles so the division is not an integer one. Example: 512000
            // of 2048000 bytes gives 25, shown as "25 %".
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            double percentage = bytesIn / totalBytes * 100;

            this.Dispatcher.Invoke(
            ptrSetControlPropertyThreadSafeDelegateLabel,
            new object[] { label_statu, Langue.getLanguageString((int)Langue.index.DOWNLOAD_ONGOING) + Math.Truncate(percentage).ToString() + " %" });
        }

        /// <summary>
        /// Finds the named manufacturer, makes it current, updates status, Next button and logo;
        /// maj_liste controls whether the list row is selected too.
        /// </summary>
        private void SetComboBox(string Constructeur_a_afficher, bool maj_liste)
        {
            // on selectionne tant que l'on n'a pas trouve la valeur
            try
            {
                int i = 0;
                // Linear search; when the name is absent the index runs past the end and the
                // out-of-range exception lands in the catch, giving the missing-map status and a
                // disabled Next button.
                while (String.Equals(Base.Liste_marques[i].Constructeur, Constructeur_a_afficher) == false)
                    i++;
                // si trouve
                Base.Constructeur_en_cours = Base.Liste_marques[i];
                label_statu.Content = Langue.getLanguageString((int)Langue.index.SELECTED_MANUFACTURER) + Base.Constructeur_en_cours.Constructeur;
                Button_Suivant.IsEnabled = true;

                // on selectionne la valeur si necessaire
                if (maj_liste)
                    listbox_constructeur.SelectedIndex = i;

                // Keeps the selected manufacturer visible when the saved choice is far down the
                // list.
                listbox_constructeur.ScrollIntoView(listbox_constructeur.SelectedItem);
            }

            catch
            {
                // On a failed lookup Base.Constructeur_en_cours keeps its previous value, and that
                // value's logo is what gets loaded below.
                label_statu.Content = Langue.getLanguageString((int)Langue.index.MISSING_CARTO);
                Button_Suivant.IsEnabled = false;
            }

            // chargement logo du constructeur     
            adresse_image = Directory.GetCurrentDirectory() + @"\images\" + Base.Constructeur_en_cours.Logo;

            try
            {
                // A missing image file is ignored and the previous logo stays on screen.
                BitmapImage bi3 = new BitmapImage(new Uri(adresse_image));
                Image_Logo_Constructeur.Source = bi3;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes false because the user already selected the row, which avoids setting
        /// SelectedIndex again from inside its own change event.
        /// </summary>
        private void listbox_constructeur_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared, for example by
            // Items.Clear in Page_Loaded.
            if (listbox_constructeur.SelectedItem == null)
                return;

            string constructeur = listbox_constructeur.SelectedItem.ToString();
            SetComboBox(constructeur,false);
        }
        #endregion

        #region fonction
        /// <summary>
        /// Charger les constructeurs a partir de la base
        /// </summary>
        /// <returns></returns>
        private bool ChargerConstructeursDb()
        {
            // Returns true only when the whole query was read without error; Page_Loaded shows the
            // SQLite error page on false.
            bool retour = false;
            try
            {
                const string data = "Data Source=";
                // The database file is looked for next to the entry executable, not in the working
                // directory used for logos.
                Base.De = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                Base.Cj = new SQLiteConnection(data + Base.De + @"\com.syvitia.constructeurs.sqlite");

                Base.Ck = new SQLiteCommand();
                // Sorting by name in SQL sets the list box order, since rows are added in reader
                // order.
                Base.Ck.CommandText = "SELECT * FROM constructeurs ORDER BY constructeur";
                Base.Ck.Connection = Base.Cj;

                Base.Cj.Open();
                Base.Cl = Base.Ck.ExecuteReader();

                while (Base.Cl.Read())
                {
                    // Each row gives one Marque with name, mini_bdd and logo file name; rows are
                    // appended to Base.Liste_marques without clearing it first.
                    Base.Marque constructeur = default(Base.Marque);
                    // GetString throws on a NULL column, so one incomplete row makes the whole
                    // load fail.
                    constructeur.Constructeur = Base.Cl.GetString(Base.Cl.GetOrdinal("constructeur"));
                    constructeur.Mini_bdd = Base.Cl.GetString(Base.Cl.GetOrdinal("mini_bdd"));
                    constructeur.Logo = Base.Cl.GetString(Base.Cl.GetOrdinal("petit_logo_bas_gauche"));
                    Base.Liste_marques.Add(constructeur);
                }

                Base.Cl.Close();

                retour = true;
            }
            catch
            {
                // Any failure in opening, querying or reading is reported through
                // Base.AfficherErreur before false is returned.
                Base.AfficherErreur("Base.ConnectToDatabase");
                retour = false;
            }

            return retour;
        }
        #endregion
    }
}
