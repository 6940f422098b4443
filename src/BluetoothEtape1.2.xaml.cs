/*
 * Finds the serial port that an ELM-style OBD adapter answers on, then opens it, probes the
 * protocol and moves to the next page. GereCOM fills the port list and preselects the port
 * remembered in the current-user registry. Suivant_Click builds the candidate array sortie, starts
 * a 200 ms animation timer and starts a BackgroundWorker. Recherche_DoWork runs TestePort on each
 * candidate until one replies. On the UI thread, Recherche_Completed reads validation and portCOM,
 * saves the port, opens the shared GlobalNotebook.mySerialPort, runs GereProtocole and navigates
 * to ConnectEtape1; if no port replied, it shows a dialog and goes back. The fields validation,
 * portCOM and sortieCOM carry results from the worker thread to the completion handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.Windows.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Data.SQLite;
using System.Data;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Logique d'interaction pour BluetoothEtape1.xaml
    /// </summary>
    public sealed partial class BluetoothEtape1 : Page
    {
        /// <summary>
        /// variables necessaires au programme
        /// </summary>
        string[] tabPort;

        /// <summary>
        /// Holds the ports Recherche_DoWork will test: one entry for a list or manual choice, or
        /// every name in tabPort for automatic search.
        /// </summary>
        string[] sortie;

        /// <summary>
        /// Written on the worker thread with each TestePort result and read by Recherche_Completed
        /// once the worker has finished.
        /// </summary>
        bool validation = false;

        /// <summary>
        /// A new worker is created on every Suivant_Click.
        /// </summary>
        BackgroundWorker worker;

        /// <summary>
        /// A new timer is created on every Suivant_Click and stopped in Recherche_Completed.
        /// </summary>
        DispatcherTimer timer;

        /// <summary>
        /// TestePort rebuilds this as "COM" plus the parsed number for each port it tests, so after
        /// the loop it names the last port tested, which is the accepted one when validation is
        /// true.
        /// </summary>
        public string portCOM = string.Empty;

        /// <summary>
        /// Holds the untrimmed candidate string; this, not portCOM, is saved as LastPort in the
        /// registry.
        /// </summary>
        string sortieCOM = string.Empty;

        /// <summary>
        /// Direction of the progress animation: true while the bar fills, false while it empties.
        /// </summary>
        public bool retenter = true;

        /// <summary>
        /// Used with Dispatcher.Invoke so TestePort, running on the worker thread, can set a
        /// Label's content on the UI thread.
        /// </summary>
        private delegate void UpdateStatus(Control pWindowControl, string pText);

        public BluetoothEtape1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fonction de lecture des ports actifs sur le PC
        /// </summary>
        void GereCOM(object sender, RoutedEventArgs e)
        {
            // Resets the controls before the port list is read again.
            lancer_ok.IsEnabled = true;
            port_laisse_libre.Items.Clear();
            numero_port.Text = "Port between COM1 and COM20";

            string COM;

            /// port utilise pour la communication
            try
            {
                tabPort = SerialPort.GetPortNames();
                // With no ports, Next stays disabled and the method returns before the registry
                // lookup.
                if (tabPort.Length == 0)
                {
                    lancer_ok.IsEnabled = false;
                    MessageBox.Show("No com port found !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    AucunPort();
                    return;
                }
                GlobalNotebook.WriteToLog("Serach BlueTooth port !");

                int i = 0;
                foreach (string port in tabPort)
                {
                    i++;
                    GlobalNotebook.WriteToLog("Port BlueTooth " + i.ToString() + " = " + port);
                    port_laisse_libre.Items.Add(port);
                }
                // The first port is the default selection; a remembered port found below overrides
                // it.
                port_laisse_libre.SelectedIndex = 0;
            }
            catch
            {
                lancer_ok.IsEnabled = false;
                AucunPort();
                return;
            }
            GlobalNotebook.WriteToLog("Search last port in registry");

            RegistryKey HKCU;

            // recherche d'un port en clef de registre windows
            try
            {
                HKCU = Registry.CurrentUser;

                // OpenSubKey returns null when the key does not exist, so GetValue then throws;
                // the catch turns that, or a value that is not a string, into an empty port name.
                COM = (string)HKCU.OpenSubKey(@"Software\RalveRen", true).GetValue("LastPort");
            }
            catch
            {
                COM = string.Empty;
            }
            // With no remembered port, automatic search is preselected.
            if ((COM == null) || (COM == string.Empty))
            {
                port_personnalise.Content = "A COM Port choose";
                port_auto.IsChecked = true;
                return;
            }

            int portOk = 0;
            // The loop below runs only when the item is present, so it always breaks on the
            // matching index.
            if (port_laisse_libre.Items.Contains(COM))
            {
                for (portOk = 0; portOk < port_laisse_libre.Items.Count; portOk++)
                {
                    if (port_laisse_libre.Items[portOk].ToString() == COM)
                    {
                        break;
                    }
                }
                port_laisse_libre.SelectedIndex = portOk;
                port_personnalise.Content = "Last COM Port Found";
                port_choix.IsChecked = true;
                port_choix.Content = "Choose in list";
            }
            else
            {
                // A remembered port that is no longer listed falls back to automatic search.
                port_personnalise.Content = "A COM Port choose";
                port_auto.IsChecked = true;
            }
        }

        /// <summary>
        /// appui sur bouton suivant
        /// </summary>
        void Suivant_Click(object sender, RoutedEventArgs e)
        {
            // Next is re-enabled only on the failure path of Recherche_Completed.
            lancer_ok.IsEnabled = false;
            // libre choix du PORT
            if (port_choix.IsChecked == true)
            {
                sortie = new string[1];
                sortie[0] = (string)port_laisse_libre.SelectedItem;
            }

            // entrer manuellement le port
            if (port_manuelle.IsChecked == true)
            {
                sortie = new string[1];
                sortie[0] = numero_port.Text;
            }

            // recherche auto du port
            if (port_auto.IsChecked == true)
            {
                // Automatic search tests the array read by the last GereCOM call, in its order.
                sortie = tabPort;
            }

            //Lance le *DispatcherTimer*
            timer = new DispatcherTimer();
            timer.Tick += Animation_Tick;
            // The timer steps 5 per 200 ms tick, so a sweep from 0 to 100 takes 20 ticks, about 4
            // seconds.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Start();

            //Lance le *BackgroundWorker*
            worker = new BackgroundWorker();
            worker.DoWork += Recherche_DoWork;
            worker.RunWorkerCompleted += Recherche_Completed;
            // The worker was created on the UI thread, so Recherche_Completed is raised back on
            // that thread.
            worker.RunWorkerAsync();
        }

        void AucunPort()
        {
        }

        /// <summary>
        /// Procedure test du bon port en communication - retour bool
        /// </summary>
        /// <param name="NomPort"></param>
        /// <returns></returns>
        public bool TestePort(string NomPort)
        {
            // Result returned to Recherche_DoWork; it stays false on every early return.
            bool OuiOkNon;

            string numero = string.Empty;
            numero = string.Empty;

            int num;

            UpdateStatus porttest = new UpdateStatus(UpdateLabel);

            SerialPort serialPort = new SerialPort();
            try
            {
                try
                {
                    // Splits after three characters, e.g. "COM7" gives "7" and then 7; names
                    // shorter than three characters throw here.
                    NomPort.Substring(0, 3);
                    numero = NomPort.Substring(3, NomPort.Length - 3);
                    num = Convert.ToInt16(numero);
                }
                catch
                {
                    try
                    {
                        // Fallback drops one trailing character, e.g. numero "12a" gives 12; if it
                        // still fails, or numero is empty, the port is reported as incorrect.
                        num = Convert.ToInt16(numero.Substring(0, numero.Length - 1));

                    }
                    catch
                    {
                        // Invoke blocks the worker until the label has been updated on the UI
                        // thread.
                        this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " incorrect port UPDATE THE APPLICATION !" });
                        GlobalNotebook.WriteToLog(NomPort + " incorrect port UPDATE THE APPLICATION !");
                        return false;
                    }
                }

                /// on ouvre le port
                portCOM = @"COM" + num.ToString();
                // The name is rebuilt from the number, so "COM07" is opened as "COM7".
                serialPort.PortName = @"COM" + num.ToString();

                /// fixe ses caractéristiques
                serialPort.BaudRate = 9600;

                // If Open fails, for example on a busy port, the method returns false; the finally
                // block still closes and disposes the port.
                try
                {
                    /// ouvre le com
                    serialPort.Open();
                    // Set after Open; a write blocked longer than 1000 ms throws and is handled by
                    // the catch below.
                    serialPort.WriteTimeout = 1000;
                    this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " opening - " + NomPort + " Opened !" });
                    GlobalNotebook.WriteToLog(NomPort + " opening - " + NomPort + " Opened !");
                    // With NewLine set to a carriage return, WriteLine sends "ATZ" followed by
                    // "\r".
                    serialPort.NewLine = Convert.ToString('\r');

                }
                catch
                {
                    OuiOkNon = false;
                    this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " can't open - " + " maybe COM busy" });
                    GlobalNotebook.WriteToLog(NomPort + " can't be open ");
                    return OuiOkNon;
                }

                /// envoi la commande pour tester le port "ATZ" et verifie la réponse attendue
                try
                {
                    serialPort.WriteLine("ATZ");

                    this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " data sent - trying reading data !" });
                    GlobalNotebook.WriteToLog(NomPort + " data sent - trying reading data !");
                }
                catch
                {
                    OuiOkNon = false;
                    this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " unable to write to port - Try another com port !" });
                    GlobalNotebook.WriteToLog(NomPort + " data  not sent ");
                    return OuiOkNon;
                }

                // Waits a fixed second; ReadExisting only returns what is already buffered, so a
                // reply that arrives later is not seen.
                System.Threading.Thread.Sleep(1000);

                string lecture = serialPort.ReadExisting();

                if (string.IsNullOrEmpty(lecture))
                {
                    OuiOkNon = false;
                    this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " no data received " });
                    GlobalNotebook.WriteToLog(NomPort + " no data received ");
                }

                else
                {
                    // A reply counts only if it contains "ELM"; an empty reply leaves
                    // GlobalNotebook.PortValide unchanged.
                    if (lecture.Contains("ELM"))
                    {
                        OuiOkNon = true;
                        GlobalNotebook.PortValide = true;
                        this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " data received - Waiting for Validation !" });
                        GlobalNotebook.WriteToLog(NomPort + " data received - Waiting for Validation !");

                    }
                    else
                    {
                        GlobalNotebook.PortValide = false;
                        OuiOkNon = false;
                        this.Dispatcher.Invoke(porttest, new object[] { port_personnalise, NomPort + " wrong data received " });
                        GlobalNotebook.WriteToLog(NomPort + " wrong data received ");

                    }

                }
            }
            finally
            {
                // Runs on every return, so the port is released before Recherche_Completed reopens
                // it through mySerialPort.
                serialPort.Close();

                serialPort.Dispose();
            }

            return OuiOkNon;
        }

        /// <summary>
        /// Evenement lance le timer
        /// </summary>
        void Animation_Tick(object sender, EventArgs e)
        {
            /// permet de faire animation pendant recherche du port
            switch (retenter)
            {
                // Fills the bar in steps of 5 up to 100, then flips the direction.
                case true:
                    if (progress_port.Value < 100)
                    {
                        progress_port.Value += 5;
                    }
                    else
                    {
                        retenter = false;
                    }
                    break;
                // Empties the bar in steps of 5 down to 0, then flips the direction back.
                case false:
                    if (progress_port.Value > 0)
                    {

                        progress_port.Value -= 5;
                    }
                    else
                    {
                        retenter = true;
                    }
                    break;
            }

            //Relance le curseur pour qu'il soit tout le temps en mode *attente*
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Procedure d'affichage des bonnes informations
        /// </summary>
        /// <param name="pWindowControl"></param>
        /// <param name="pText"></param>
        private void UpdateLabel(Control pWindowControl, string pText)
        {
            ((Label)pWindowControl).Content = pText;
        }

        /// <summary>
        /// Procedure lancement du backgroundworker
        /// </summary>
        void Recherche_DoWork(object sender, DoWorkEventArgs e)
        {
            /// surveillance du port laisse libre en acces
            /// 
            sortieCOM = string.Empty;

            // Stops at the first port that replies; otherwise validation keeps the result of the
            // last port tested.
            for (int i = 0; i < sortie.Length; i++)
            {
                /// si présent on locke le port
                sortieCOM = sortie[i];
                // Whitespace around the name is removed before parsing, but sortieCOM keeps the
                // raw value.
                validation = TestePort(sortieCOM.Trim());
                if (validation == true)
                {
                    break;
                }
            } 
        }

        /// <summary>
        /// Procedure LORS de la fin du backgroundworker 
        /// </summary>
        void Recherche_Completed(object sender, RunWorkerCompletedEventArgs e)
        {

            // Acces au registre windows
            RegistryKey HKCU = Registry.CurrentUser;

            // stop du timer d'animation
            timer.Stop();

            // arrete animation
            progress_port.Value = 100;
            // The bar is shown full and disabled whether or not a port was found.
            progress_port.IsEnabled = false;

            if (validation == true) // on a trouve un bon port  ouvrir
            {
                // port final du bon port 
                GlobalNotebook.COMPortOBD = portCOM;

                // on affiche le port trouvé

                information.Content = "Port selected";

                /// ecrit le port sur lequel le scanner est connecté en clef de registre
                try
                {
                    // The saved value is what GereCOM later looks for among the list items.
                    HKCU.OpenSubKey("Software\\RalveRen", true).SetValue("LastPort", sortieCOM);
                }
                catch
                {
                    MessageBox.Show("Can't create key in Registry please check rights !", "Attention", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                //// on renomme le port obtenu
                GlobalNotebook.COMPortOBD = portCOM;

                // attente
                int nombre = 0;
                // Retries every 500 ms on the UI thread, which blocks the page during each wait.
                // Any exception from Open, GereProtocole or navigation counts as one failure, and
                // the fifth failure ends the loop.
                while (true)
                {
                    Thread.Sleep(500);

                    try
                    {
                        GlobalNotebook.mySerialPort.Open(portCOM, 9600);
                        
                        GlobalNotebook.WriteToLog("mySerialPort.Open OK ");

                       // lit les protocoles et cree une clé de registre 
                        GereProtocole();

                        ConnectEtape1 envoi = new ConnectEtape1();
                        this.NavigationService.Navigate(envoi);
                        break;
                    }

                    catch
                    {
                        nombre++;

                        if (nombre >= 5)
                        {

                            /// on affiche le port trouvé
                            information.Content = "Port not found - exit !";

                            GlobalNotebook.WriteToLog("Port not found - exit !");

                            MessageBox.Show("Port not found - exit !", "Attention", MessageBoxButton.OK, MessageBoxImage.Error);

                            this.NavigationService.GoBack();
                            break;
                        }
                    }
                }

                
            }
            else // port zero
            {
                // Only this path re-enables Next, so the user can choose another port.
                lancer_ok.IsEnabled = true;

                /// on affiche le port trouvé
                information.Content = "Communication Error !";

                timer.Stop();

                DialogBluetoothProblem dialog = new DialogBluetoothProblem();
                // The modal dialog must be closed before GoBack runs.
                dialog.ShowDialog();


                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// recherche la presence des protocoles et ecrit le resultat en clé de registre
        /// </summary>
        protected void GereProtocole()
        {
            ///
            ///  Recherche des protocoles compatible avec le dispositif OBD
            ///

            GlobalNotebook.ProtocoleDetecte = false;
            // Both flags are cleared so that they reflect only this probe.
            GlobalNotebook.Protocole = false;


            /// envoi le protocole 0100
            GlobalNotebook.mySerialPort.WriteLine("0100");
            // Sends the OBD-II mode 01 PID 00 request to the adapter that was just opened.
            GlobalNotebook.WriteToLog("0100", true);
            ///recoit le protocole attendu
            GlobalNotebook.WriteCount = 2;
            // WriteCount is preset to 2 and passed by ref; its value after the call bounds the
            // loop over Trames below.
            GlobalNotebook.ResultatLecture = GlobalNotebook.mySerialPort.ByteToChar_Count(out GlobalNotebook.Trames, ref GlobalNotebook.WriteCount, GlobalNotebook.maxtramble);
            GlobalNotebook.WriteToLog("Read result = " + GlobalNotebook.ResultatLecture.ToString());
            GlobalNotebook.WriteToLog("Frames count = " + GlobalNotebook.WriteCount.ToString());

            for (int i = 0; i < GlobalNotebook.WriteCount; i++)
            {
                GlobalNotebook.WriteToLog("Frame " + i.ToString() + " : " + GlobalNotebook.Trames[i].Numero.ToString() + " = " + GlobalNotebook.Trames[i].Texte, true);

                // protocole existe dans le module
                if (GlobalNotebook.Trames[i].Texte.Contains(">"))
                {
                    GlobalNotebook.WriteToLog("+------------------------------------------------------------");
                    GlobalNotebook.WriteToLog("+--------------------------- PROTOCOL  OK --------------------");
                    GlobalNotebook.WriteToLog("+------------------------------------------------------------");
                    // Any frame containing ">" counts as the adapter having answered.
                    GlobalNotebook.ProtocoleDetecte = true;

                    // Sends ATSP2 and reads new frames into Trames and WriteCount, replacing the
                    // ones the outer loop is walking.
                    GlobalNotebook.mySerialPort.WriteLine("ATSP2");
                    GlobalNotebook.WriteToLog("ATSP2", true);
                    ///reception
                    GlobalNotebook.WriteCount = 2;
                    GlobalNotebook.ResultatLecture = GlobalNotebook.mySerialPort.ByteToChar_Count(out GlobalNotebook.Trames, ref GlobalNotebook.WriteCount, GlobalNotebook.maxtramble);

                    // The outer counter is reused here, so it ends equal to the new WriteCount;
                    // the outer i++ then leaves the outer loop, e.g. 3 new frames gives i = 3,
                    // then 4 < 3 fails.
                    i = 0;
                    for (; i < GlobalNotebook.WriteCount; i++)
                    {
                        // Only this exact reply text sets GlobalNotebook.Protocole.
                        if (GlobalNotebook.Trames[i].Texte.Contains("41 00 98 39 38 3B 13"))
                        {
                            GlobalNotebook.Protocole = true;
                        }
                    }

                    if (GlobalNotebook.Protocole)
                    {
                        GlobalNotebook.WriteToLog("+--------------------------------------------------------------");
                        GlobalNotebook.WriteToLog("+------------------- PROTOCOL ISO 14230-4 OK -----------------");
                        GlobalNotebook.WriteToLog("+--------------------------------------------------------------");
                    }
                    else
                    {
                        GlobalNotebook.WriteToLog("Protocol ISO14230 not found");
                        GlobalNotebook.WriteToLog("Error on protocol - read next");
                        GlobalNotebook.WriteToLog("Protocol ISO 9141 type unknown detected");
                    }
                }
            }

            // Reached when no frame of the 0100 reply contained ">".
            if (!GlobalNotebook.ProtocoleDetecte)
            {
                GlobalNotebook.WriteToLog("+------------------------------------------------------------");
                GlobalNotebook.WriteToLog("OBD interface not found");
                GlobalNotebook.WriteToLog("+------------------------------------------------------------");
            }

            /// ecriture dans registery windows
            RegistryKey cleregistre = Registry.CurrentUser;
            RegistryKey autocleCar = cleregistre.OpenSubKey("Software\\RalveRen", true);
            if (autocleCar == null)
            {
                // The key is created if it is missing, so the write below does not depend on
                // GereCOM having found it.
                autocleCar = cleregistre.CreateSubKey("Software\\RalveRen");
            }

            // Stored as the text "True" or "False".
            autocleCar.SetValue("ProtocoleOK", GlobalNotebook.ProtocoleDetecte.ToString());

        }
    }
}
