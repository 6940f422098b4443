namespace ObdDiagScanWpf
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    
    
    /// <summary>
    /// Page_DTC
    /// </summary>
    public sealed partial class Page_DTC : System.Windows.Controls.Page
    {
        private delegate void UpdateCallback(System.Windows.Controls.Control obj, string val);

        private BackgroundWorker bw;

        private bool ChkFonctionnement;

        private bool ChkMemoire;

        private BitmapImage myBitmapImage;

        private System.Uri MyUri;

        private int NbrDefautsCourants;

        private bool testvoyant;

        private int TotalDefautsMemorises;

        private bool success;

        private bool successCodes;

        private int temporise;

        private string Message;

        private List<string> myItems;

        private string CodeSimule;
        
        /// <summary>
        /// Page_DTC
        /// </summary>
        public Page_DTC()
        {
            this.InitializeComponent();
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            // Ici instructions spécifiques que je veux voir exécutées au chargement de la page
            while (NavigationService.CanGoBack)
            {
                // Clears the navigation history, so the page cannot be left through Back while the
                // worker is using the adapter.
                NavigationService.RemoveBackEntry();
            }

            // The list is emptied before the worker fills it, so a reload does not append to
            // earlier results.
            ListeDefauts.Items.Clear();
            Functions.Log("--------------------");
            Functions.Log("Page Défauts chargée");
            Functions.Log("--------------------");
            bw = new BackgroundWorker();
            bw.DoWork += this.bw_DoWork;
            bw.RunWorkerCompleted += this.bw_RunWorkerCompleted;

            // lancement du backgroundworker
            bw.RunWorkerAsync();
        }


        private bool TraiteDefaut(string chaine, out int NbrDefauts, out bool ChkFonctionnement)
        {
            //Decodage de la partie "Nombre de DTC Courants" = Message "41 01 XX XX YY YY YY YY"

            // Retrait du \r + suppression des caracteres non souhaités
            chaine = chaine.Replace('\r', ' ');
            // The adapter prompt '>' and carriage returns are blanked out before the header check.
            chaine = chaine.Replace('>', ' ');
            chaine = chaine.Trim();
            Message = chaine;

            // si la chaine est vide, on quitte immédiatement
            if (chaine == string.Empty)
            {
                NbrDefauts = 0;
                ChkFonctionnement = false;
                return (false);
            }

            // Verification du nbr de caracteres
            //...Si pas entete + 1 nbr , on s'arrete .
            int ObdDataLength = 0x04;
            // Length of "41 01" plus four " XX" groups: 5 + 3 × 4 = 17 characters.
            int HeaderLength = 5 + 3*ObdDataLength;
            if (chaine.Length < HeaderLength)
            {
                NbrDefauts = 0;
                ChkFonctionnement = false;
                return (false);
            }

            //Verification de l'entete = 41 01 XX XX = Reponse à la commande 01 01
            string ObdHeader = chaine.Substring(0, 5);
            // The reply header to the command 01 01.
            string ObdHeaderAttendu = "41 01";
            if (ObdHeader != ObdHeaderAttendu)
            {
                NbrDefauts = 0;
                ChkFonctionnement = false;
                return (false);
            }

            //Nombre de défauts (bit 0 à 6 du premier octet)
            int ObdData = Functions.HexToInt(chaine.Substring(6, 2));
            // Bit 7 of ObdData sets the lamp flag and bits 0 to 6 give the count. For example,
            // 0x83 gives (0x80 >> 7) == 1, so the lamp is on, and 0x83 & 0x7F = 3 codes. With the
            // 0xF0 mask, only bits 4 to 7 reach the shift, and the result is 0 or 1.
            ChkFonctionnement = ((ObdData & 0xF0) >> 7) == 1;
            NbrDefauts = ObdData & 0x7F;

            return (true);
        }

        private bool TraiteCode(string chaine, out bool success, out int NbrDefauts, out List<string> myCodes)
        {
            //Decodage de la partie "Code" = Message "43 XX YY YY YY YY YY....."
            success = false;
            NbrDefauts = 0;
            myCodes = new List<string>();

            // On efface le array
            myCodes.Clear();

            // Retrait du \r + suppression des caracteres non souhaités
            chaine = chaine.Replace('\r', ' ');
            chaine = chaine.Replace('>', ' ');
            chaine = chaine.Trim();
            Message = chaine;

            //Verification du nbr de caracteres (Si pas entetes = 43 XX, etc... on quitte)
            if (chaine == string.Empty)
            {
                success = false;
                NbrDefauts = 0;
                // Every failure path leaves a single "NO DATA" entry. RechercheDefaut shows this
                // entry as "Pas de réponse" instead of querying the database.
                myCodes.Add("NO DATA");
                return (false);
            }

            int[] mytable;
            // Shortest reply that can hold a byte after the header: "43" plus a space and two hex
            // digits, 5 characters.
            int MinimalLength = 5; // 43 plus minimum 2 bytes defaults donc 5 caractères.
            if (chaine.Length < MinimalLength)
            {
                success = false;
                NbrDefauts = 0;
                myCodes.Add("NO DATA");
                return (false);
            }

            //Verification de l'entete = 43 XX = Reponse à la commande 03 XX
            string ObdHeader = chaine.Substring(0, 2);
            string ObdHeaderAttendu = "43";
            if (ObdHeader != ObdHeaderAttendu)
            {
                success = false;
                NbrDefauts = 0;
                myCodes.Add("NO DATA");
                return (false);
            }

            // Constitution du tableau. Chaque code est codé sur 2 octets.
            int lDataSize = 2;
            int lDataNumber;
            int a;

            try
            {
                // Tableau des octets recus, sans l'entete
                Message = chaine.Remove(0, 2);
                Message = Message.Trim();
                string[] mystring = Message.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                a = 0;
                mytable = new int[mystring.Length];
                foreach (string osD in mystring)
                {
                    // Any exception while converting a token ends the parse with "NO DATA".
                    mytable[a] = Functions.HexToInt(osD);
                    a += 1;
                }
            }
            catch
            {
                success = false;
                NbrDefauts = 0;
                myCodes.Add("NO DATA");
                return (false);
            }

            // Cas ou le nombre d'octets est pair.
            // Les paires 00 00 ne sont pas des codes défaut
            if (Math.IEEERemainder(
                Convert.ToDouble(mytable.Length), 2.0) == 0.0)
            {
                if (mytable.Length < 2)
                {
                    // Pas de code
                    success = false;
                    NbrDefauts = 0;
                    myCodes.Add("NO DATA");
                    return (false);
                }
                // With an even byte count, there is no count byte, and the pairs start at index 0.
                // A 00 00 pair is padding and is skipped.
                for (int i = 0; i < mytable.Length; i = i + lDataSize)
                {
                    if (!(mytable[i] == 0 & mytable[i + 1] == 0))
                    {
                        myCodes.Add(ConvertCode(mytable[i], mytable[i + 1]));
                    }
                }

                success = true;
                NbrDefauts = myCodes.Count;
                return (true);
            }

            // Cas ou le nombre d'octets est impair : le premier octet donne le nombre de codes
            lDataNumber = mytable[0];
            if (mytable.Length < 3)
            {
                if (lDataNumber == 0 )
                {
                    // Pas de code défaut
                    success = true;
                    NbrDefauts = 0;
                    myCodes.Add("NO ERROR");
                    return (true);
                }
                else
                {
                    // Pas de code
                    success = false;
                    NbrDefauts = 0;
                    myCodes.Add("NO DATA");
                    return (false);
                }
            }
            // The loop steps by 2 from index 1. Because the byte count is odd, i + 1 always stays
            // within the array.
            for (int i = 1; i < mytable.Length; i = i + lDataSize)
            {
                if (!(mytable[i] == 0 & mytable[i + 1] == 0))
                {
                    myCodes.Add(ConvertCode(mytable[i], mytable[i + 1]));
                }
            }
            // The codes actually decoded must match the announced count for the read to count as a
            // success.
            if (myCodes.Count == lDataNumber)
            {
                // code OK
                success = true;
                NbrDefauts = myCodes.Count;
                return (true);
            }
            else
            {
                // Returns true even though success is false. The retry loop in bw_DoWork stops on
                // the return value, so a count mismatch is not retried.
                success = false;
                NbrDefauts = myCodes.Count;
                return (true);
            }
        }

        private string ConvertCode(int xx, int yy)
        {
            int a;
            string res = string.Empty;
            // The top two bits of the first byte pick the system letter, and the remaining six
            // bits plus the second byte form the number. For example, 0x41 0x23 gives 1 → "C",
            // then 0x01 and 0x23, so the result is "C0123".
            a = (xx & 0xC0) >> 6;
            switch (a)
            {
                case 0:
                    res = res + "P";
                    break;
                case 1:
                    res = res + "C";
                    break;
                case 2:
                    res = res + "B";
                    break;
                case 3:
                    res = res + "U";
                    break;
            }
            a = (xx & 0x3f);
            res = res + a.ToString("X2");
            res = res + yy.ToString("X2");
            if (res == "P0000")
            {
                res = "NO ERROR";
            }
            return res;
        }

        private bool E2k_gere(string lgcString)
        {
            // Vrai si le code est un code constructeur
            try
            {
                // The second character of a code is its first digit, and a non-zero digit means a
                // manufacturer code. For example, "P1234" gives true and "P0133" gives false. A
                // non-digit or a string that is too short throws, and this returns false.
                return Convert.ToByte(lgcString.Substring(1, 1)) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Faire une requete SQL pour avoir le defaut en fonction du code
        /// <param name="code">code à rechercher</param>
        /// <param name="MarqueForcee">Table des codes à utiliser</param>
        /// </summary>
        private void RequeteCodes_DTC(string MarqueForcee, string code)
        {
            // Requete DTC en fonction de la marque
            Functions.myCom = new SQLiteCommand
            {
                CommandText = "Select * from " + MarqueForcee + " where Code = @code",
                Connection = Functions.MyCon
            };
            // Only the code value is bound as a parameter. The table name goes into the command
            // text, since a SQL parameter cannot stand for a table.
            Functions.myCom.Parameters.AddWithValue("@code", code);

            Functions.myReader = Functions.myCom.ExecuteReader();
            if (Functions.myReader.Read())
            {
                // The "Voyant inversé" box selects the Inv columns instead of the normal ones.
                if (!testvoyant)
                {
                    Libelle.Text = Functions.myReader.GetString(Functions.myReader.GetOrdinal("Description"));
                    Code.Text = Functions.myReader.GetString(Functions.myReader.GetOrdinal("Libelle"));
                }
                else
                {
                    Libelle.Text = Functions.myReader.GetString(Functions.myReader.GetOrdinal("DescriptionInv"));
                    Code.Text = Functions.myReader.GetString(Functions.myReader.GetOrdinal("LibelleInv"));
                }
            }
            else if (!testvoyant)
            {
                Libelle.Text = "Description non trouvée";
                Code.Text = string.Empty;
            }
            else
            {
                Libelle.Text = "Description Inverse non trouvée";
                Code.Text = string.Empty;
            }
            Functions.myReader.Close();
        }

        private string Test_combine()
        {
            // ! Suite à un Multi-message, l'info est repartie sur plusieurs trames
            string strRexLTR = string.Empty;
            string Donnees = string.Empty;

            // On retrouve l'historique pour analyser un défaut ev. au format multi trame
            strRexLTR = Functions.ELM.GetLastFrames();
            Functions.Log("Dernière commande reçue par le bloc = " + strRexLTR);

            StringSplitOptions ESS = StringSplitOptions.RemoveEmptyEntries;
            char Sep1 = Convert.ToChar(13);
            char[] Separateur = {Sep1};
            string[] strTableauCommande = strRexLTR.Split(Separateur, ESS);
            if (strTableauCommande.Length == 0)
            {
                strRexLTR = "Pas de trame détectée";
                return (strRexLTR);
            }

            // retraitement du résultat
            for (int i = 0; i < strTableauCommande.Length; i++)
            {
                Donnees = string.Empty;
                Donnees = strTableauCommande[i].Replace('\r', ' ');
                Donnees = Donnees.Trim();
                strTableauCommande[i] = Donnees;
            }

            // Only a first line of exactly 3 characters is treated as a multi-frame length header.
            // Any other first line is returned as a single-frame reply.
            if (strTableauCommande[0].Length != 3)
            {
                // Pas de multitrame
                return (strTableauCommande[0]);
            }

            // La première ligne donne le nombre d'octets à lire
            int lDataLength = 0;
            try
            {
                // The two characters after the first one are read as the hex byte count.
                lDataLength = Functions.HexToInt(strTableauCommande[0].Substring(1, 2));
            }
            catch
            {
                strRexLTR = "Réponse non satisfaisante";
                return (strRexLTR);
            }
            // On calcule le nombre de trames à lire : 6 octets dans la première, 7 dans les suivantes
            int nRows = (lDataLength - 6) / 7;
            int extra = lDataLength - 6 - (7 * nRows);
            // Frame count for a multi-frame reply, where the first frame holds 6 bytes and each
            // later one 7. For example, 0x0E = 14 bytes gives nRows = 1 and extra = 1, so nTotLine
            // = 3 (6 + 7 + 1). Below 6 bytes, nRows truncates to 0 and extra is negative, so one
            // frame is still required.
            int nTotLine = nRows + 1 + Convert.ToInt32((extra > 0));
            // The first line is the length line, so at least nTotLine + 1 lines must be present.
            if (strTableauCommande.Length < nTotLine + 1)
            {
                strRexLTR = "Réponse incomplète";
                return (strRexLTR);
            }

            // Lecture de la trame en cascades
            strRexLTR = string.Empty;
            for (int j = 0; j < nTotLine; j++)
            {
                Donnees = strTableauCommande[j + 1];
                Functions.Log("Commande traitée = " + j.ToString() + "   Avec le contenu : " + Donnees);
                // Each frame line must start with its own index followed by ':'. The index and the
                // colon are compared as two characters, so only frames 0 to 9 can match.
                if (Donnees.Substring(0, 2) != j.ToString() + ":")
                {
                    strRexLTR = "Trame non conforme";
                    return (strRexLTR);
                }
                else
                {
                    strRexLTR = strRexLTR + Donnees.Substring(2);
                }
            }

            try
            {
                Separateur = new char[] {' '};
                string[] strrext = strRexLTR.Split(Separateur, ESS);
                strRexLTR = string.Empty;
                // Keeps exactly lDataLength byte tokens and drops any padding after them. If there
                // are fewer tokens, the index throws and the catch returns an error text. The
                // two-space joins do no harm, because TraiteCode splits with RemoveEmptyEntries.
                for (int k = 0; k < lDataLength; k++)
                {
                    strRexLTR = strRexLTR + strrext[k] + "  ";
                }
                strRexLTR = strRexLTR.Trim();
            }
            catch
            {
                strRexLTR = "Longueur à analyser";
            }
            return (strRexLTR);
        }

        /// <summary>
        /// Evenement clic sur le défaut de la liste
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void ListeDefauts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Au changement de code selectionné : recherche du libellé associé
            RechercheDefaut();
        }

        /// <summary>
        /// Retour à la page d'accueil
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void Retour_Accueil_Click(object sender, RoutedEventArgs e)
        {
            // Ici retour vers la page d'accueil
            MenuPrincipal newPage = new MenuPrincipal();
            NavigationService.Navigate(newPage);
        }

        /// <summary>
        /// Effacer les codes defauts
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void EffacerDefauts(object sender, RoutedEventArgs e)
        {
            // Confirmation
            MessageBoxResult result = MessageBox.Show("Utiliser cette fonction entrainera l'extinction automatique du témoin moteur",
                "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.OK)
            {
                MessageBox.Show("Actions : éteindre moteur, Pas d'autres appareil en fonctionnement", "Effacement", MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // On efface tout
                // puis on aff.
                try
                {
                    // Send errors are ignored. The receipt read below then reports what came back.
                    Functions.ELM.send("04 1");
                }
                catch
                {
                }

                Functions.Log("Effacement des défauts envoyé");
                // Gives the vehicle time to answer the clear command before the receipt is read.
                Thread.Sleep(330);
                string strR;
                try
                {
                    strR = Functions.GetElmModel().receipt;
                }
                catch
                {
                    strR = "pas de reception";
                }

                Functions.LogTrace("Reponse au reset du DTC = " + strR, true);

                TotalDefauts.Text = "No DATA";
                ListeDefauts.Items.Clear();

                // Retour à la normale
                MyUri = new System.Uri("pack://application:,,,/Images/voyant_debranche.png");
                myBitmapImage = new BitmapImage(MyUri);
                EtatVoyant_Image.Source = myBitmapImage;
                MyUri = new System.Uri("pack://application:,,,/Images/voyant_eteint.png");
                myBitmapImage = new BitmapImage(MyUri);
                Image_Voyant_Test.Source = myBitmapImage;
                LabelEtatVoyant.Content = "No CLEAR";

                // On remplit la liste
                ListeDefauts.Items.Add("P0000");
                // Selecting the placeholder raises SelectionChanged, which fills the description
                // through RechercheDefaut before the texts below are set.
                ListeDefauts.SelectedIndex = 0;

                // Ecriture des libellés
                Libelle.Text = "Pas de défaut détecté";
                Code.Text = "XXXXXXXX";

                // fin
                MessageBox.Show("Défauts effacés", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Element : Evenement controle CheckBox1 - simulation d'un défaut
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void CheckBoxVinCoche(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Recherche en cours", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

            Random myRandom = new Random();

            // On compte le nbr d'items
            Functions.myCom = new SQLiteCommand {CommandText = "SELECT count(NUM) from Codes_E", Connection = Functions.MyCon};
            // 1 + Math.Floor of count × [0, 1) yields 1 to count. For example, a count of
            // 100 gives values from 1 to 100.
            int nbrItems = Convert.ToInt16(1 + Math.Floor(Convert.ToInt32(Functions.myCom.ExecuteScalar()) * myRandom.NextDouble()));

            // On en prend un au hasard
            Functions.myCom = new SQLiteCommand {CommandText = "Select * from Codes_E where NUM='" + nbrItems.ToString() + "'", Connection = Functions.MyCon};
            // Only the first matching row is read, and its Code column becomes the simulated
            // fault.
            Functions.myReader = Functions.myCom.ExecuteReader();
            Functions.myReader.Read();
            CodeSimule = Functions.myReader.GetString(Functions.myReader.GetOrdinal("Code"));
            Functions.myReader.Close();

            TotalDefauts.Text = "Remontée OBD2 simulée";
            MyUri = new System.Uri("pack://application:,,,/Images/voyant_debranche.png");
            myBitmapImage = new BitmapImage(MyUri);
            EtatVoyant_Image.Source = myBitmapImage;
            MyUri = new System.Uri("pack://application:,,,/Images/voyant_allume.png");
            myBitmapImage = new BitmapImage(MyUri);
            Image_Voyant_Test.Source = myBitmapImage;
            LabelEtatVoyant.Content = "Defaut détecté";
            EtatVoyant_Image.Source = myBitmapImage;

            // On efface la liste
            ListeDefauts.Items.Clear();
            ListeDefauts.Items.Add(CodeSimule);

            // On fixe la sélection à 0
            ListeDefauts.SelectedIndex = 0;
            RechercheDefaut();
        }


        /// <summary>
        /// Element : Evenement controle CheckBox2
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void Checked1(object sender, RoutedEventArgs e)
        {
            // Ici la coche doit déclencher une refresh de la liste
            testvoyant = true;
            // Re-reads the selected code, so the description follows the checkbox at once.
            RechercheDefaut();
        }

        /// <summary>
        /// Element : Evenement controle CheckBox2
        /// <param name="sender">L'objet</param>
        /// <param name="e">Le Evenement</param>
        /// </summary>
        private void Unchecked1(object sender, RoutedEventArgs e)
        {
            // Ici la coche doit déclencher une refresh de la liste
            testvoyant = false;
            RechercheDefaut();
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Methode qui remplira la page apres le chargement de la page

            // Si j'essai d'écrire direct : erreur cross thread operation
            UpdateCallback ObjUpdate = this.SetPropertyThreadSafe;
            // This runs on the worker thread, so labels are updated through the Dispatcher.
            // SetPropertyThreadSafe casts its target to Label, so only labels may be passed.
            this.Dispatcher.Invoke(ObjUpdate, LabelMarqueChoisie, "Tourne moteur");

            myItems = new List<string>();

            // on Vide le tableau
            myItems.Clear();

            // *** Etape 1 : test du Voyant MI -  Envoi de la commande 
            temporise = 0;
            string Argument;

            // Boucle de commande, 5 tentatives au plus
            do
            {
                // Mode de test du defaut
                Argument = "01 01 1";
                try
                {
                    Functions.ELM.send(Argument);
                }
                catch
                {
                }
                // on logue
                Functions.LogTrace("Commande envoyée = " + Argument, true);

                // on laisse le temps a la Voiture de decoder. voiture lente ou message complet
                Thread.Sleep(330);
                string strR;
                try
                {
                    strR = Functions.GetElmModel().receipt;
                }
                catch
                {
                    strR = "pas de reception";
                }
                // Each pass overwrites NbrDefautsCourants and ChkFonctionnement. After 5 failures,
                // they stay at 0 and false, and success stays false.
                success = TraiteDefaut(strR, out NbrDefautsCourants, out ChkFonctionnement);

                // on s'assure si le processus a bien fonctionné
                if (success)
                {
                    // sortie de boucle
                    Functions.LogTrace("Test nbr d'erreurs, Total =" + Message, true);
                    Functions.LogTrace("nbr EC" + NbrDefautsCourants.ToString(), true);
                    Functions.LogTrace("ChkFonctionnement" + ChkFonctionnement.ToString(), true);
                    break;
                }
                else
                {
                    // Si nouvelle tentative, on remonte la chaine
                    temporise = temporise + 1;
                    Functions.LogTrace("-- Une erreur est remontee mais pas stockée " + Message, true);
                }
            } while (temporise < 5);

            // On lit les codes defauts 
            // *** Etape 2 : Do you get the code ?

            this.Dispatcher.Invoke(ObjUpdate, LabelMarqueChoisie, "Code DTC");
            temporise = 0;
            while (true)
            {
                // envoi de la requete 03
                Argument = "03 0";
                try
                {
                    Functions.ELM.send(Argument);
                }
                catch
                {
                }
                Functions.LogTrace("Commande envoyée = " + Argument, true);

                // on laisse le temps a la Voiture de decoder
                Thread.Sleep(330);
                string strR;

                // Réception du code défaut - selon le mode, la réponse peut être répartie sur plusieurs trames,
                // on les regroupe avec la fonction Test_combine prevue à cet effet.
                try
                {
                    // In these two adapter modes, the reply may span several frames. The code
                    // waits longer and rebuilds the reply from the adapter's frame history instead
                    // of reading the last receipt.
                    if (Functions.mode == 6 || Functions.mode == 8)
                    {
                        // Extra wait so that all frames of a long reply have arrived in the
                        // history.
                        Thread.Sleep(1000);
                        strR = Test_combine();
                    }
                    else
                    {
                        strR = Functions.GetElmModel().receipt; 
                    }

                    Functions.LogTrace("Validation de reception des commandes = " + strR, true);
                }
                catch
                {
                    strR = "Pas de branchement ou mauvaise vitesse d'ECU";
                    Functions.Log(strR);
                }
                // The out parameter named success in TraiteCode is bound to ChkMemoire here. The
                // loop's exit is decided by the return value, stored in successCodes.
                successCodes = TraiteCode(strR, out ChkMemoire, out TotalDefautsMemorises, out myItems);
                if (successCodes)
                {
                    // sortie de boucle
                    break;
                }
                // Si nouvelle tentative, on remonte la chaine
                temporise = temporise + 1;
                Functions.Log("Une erreur est remontee mais pas stockée = " + Message);
                Functions.Log("ChkMemoire" + ChkMemoire.ToString());
                Functions.Log("nbrIdxDTC" + TotalDefautsMemorises.ToString());
                // At most 5 attempts are made. After that, myItems holds the "NO DATA" entry from
                // the last failed parse.
                if (temporise >= 5)
                {
                    break;
                }
            }

            if (successCodes)
            {
                Functions.Log("Test nbr d'erreurs, Total =" + Message);
                Functions.Log("ChkMemoire" + ChkMemoire.ToString());
                Functions.Log("nbrIdxDTC" + TotalDefautsMemorises.ToString());
            }

            // On va mettre à jour la liste des defauts sur la page principale
            this.Dispatcher.Invoke(ObjUpdate, LabelMarqueChoisie, "Lecture Résult. CODE");
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Ici on affiche le resultat. Si on a besoin de venir de la method bw_DoWork, il faut invoker
            Retour_Accueil_btn.IsEnabled = true;
            Effacer.IsEnabled = true;

            // The lamp image and the count are shown only when step 1 parsed a reply. Otherwise,
            // the images keep their previous state.
            if (success)
            {
                TotalDefauts.Text = NbrDefautsCourants.ToString();
                if (ChkFonctionnement)
                {
                    MyUri = new System.Uri("pack://application:,,,/Images/voyant_allume.png");
                    myBitmapImage = new BitmapImage(MyUri);
                    Image_Voyant_Test.Source = myBitmapImage;
                    LabelEtatVoyant.Content = "Defaut détecté";
                }
                else
                {
                    MyUri = new System.Uri("pack://application:,,,/Images/voyant_eteint.png");
                    myBitmapImage = new BitmapImage(MyUri);
                    Image_Voyant_Test.Source = myBitmapImage;
                    LabelEtatVoyant.Content = "No CLEAR";
                }
            }

            // on fixe les items pour la saisie
            int nombre_defauts = 1;
            // myItems is never null here, because TraiteCode always assigns a new list.
            if (myItems.Count > 0)
            {
                foreach (string nObj_string in myItems)
                {
                    ListeDefauts.Items.Add(nObj_string);
                    Functions.Log("Code défaut numéro " + nombre_defauts.ToString() + ":" + nObj_string);
                    nombre_defauts = nombre_defauts + 1;
                }
            }
            else
            {
                Functions.Log("NO ERROR");
                ListeDefauts.Items.Add("NO ERROR");
            }

            // on met la focale sur 0
            ListeDefauts.SelectedIndex = 0;

            // Affichage du nbr de defaut courants
            switch ((4 * Convert.ToInt16(!ChkFonctionnement)) + (2 * Convert.ToInt16((NbrDefautsCourants > 0))) +
                    (1 * Convert.ToInt16(!(TotalDefautsMemorises == NbrDefautsCourants))))
            {
                // The selector is 4 when the lamp is off, 2 when current faults exist, and 1 when
                // the stored count differs from the current count. For example, lamp on with 2
                // current and 2 stored gives 0 + 2 + 0 = 2. If step 1 failed, TraiteDefaut left
                // the lamp false and the count 0, so the value is at least 4.
                case 0:
                    MessageBox.Show("Le voyant est éteint, le rapport est correct, pas de défauts.", "Diagnostic",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Functions.Log("Msg 01 = voyant eteint, Le rapport est correct, pas de défauts");
                    return;
                case 1:
                    MessageBox.Show(
                        "Voyant eteint, Rapport incorrect : Erreur mémorisée alors qu'aucune défaillance n'est soulignée. " +
                        "Il faut consulter un spécialiste", "Rapport incorrect", MessageBoxButton.OK, MessageBoxImage.Information);
                    Functions.Log("Msg 02 = Erreur mémorisée alors qu'aucune défaillance n'est soulignée.");
                    return;
                case 2:
                    Functions.Log("Msg 03 = Defaut courant ou orignal");
                    // on met à jour le logo des défauts
                    MyUri = new System.Uri("pack://application:,,,/Images/voyant_debranche.png");
                    myBitmapImage = new BitmapImage(MyUri);
                    EtatVoyant_Image.Source = myBitmapImage;
                    return;
                case 3:
                    MessageBox.Show(
                        "Le rapport est correct, Une défaillance est soulignée car mémorisée mais n'est pas présente. " +
                        "Utiliser la fonction pour effacer les erreurs mémorisées", "Défaut mémorisé", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    Functions.Log("Msg 04 = Une dfaillance est soulignee car mémorisée mais n'est pas présente.");
                    return;
                case 4:
                    // On met à jour l'affichage des images
                    Functions.Log("Les erreurs en cours et memorisées sont identiques");
                    MyUri = new System.Uri("pack://application:,,,/Images/voyant_debranche.png");
                    myBitmapImage = new BitmapImage(MyUri);
                    EtatVoyant_Image.Source = myBitmapImage;
                    return;
                case 5:
                    MessageBox.Show(
                        "Le rapport est correct, A la fois des défauts en cours et mémorisées sont soulignées " +
                        "mais ils ne sont pas identiques, Utiliser la fonction pour effacer les erreurs mémorisées",
                        "Défauts différents", MessageBoxButton.OK, MessageBoxImage.Information);
                    Functions.Log(
                                  "Msg 06 = A la fois des défauts en cours et mémorisées sont soulignées mais ils ne sont pas identiques");
                    return;
                case 6:
                    MessageBox.Show("Le rapport est incorrect, un problème a été détecté mais il n'est pas souligné",
                        "Problème détecté", MessageBoxButton.OK, MessageBoxImage.Information);
                    Functions.Log("Msg 07 = Le rapport est incorrect, un problème a été détecté mais il n'est pas souligné");
                    return;
                case 7:
                    MessageBox.Show("Le rapport est correct, un problème a été détecté", "Problème détecté", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    Functions.Log("Msg 08 = Le rapport est correct, un probleme a été détecté");
                    return;
                    // Si processus inconnu
                default:
                    Functions.Log("Probleme de systeme de detection");
                    return;
            }
        }

        /// <summary>
        /// Recherche du libellé du défaut sélectionné dans la base SQL, selon la marque choisie
        /// </summary>
        private void RechercheDefaut()
        {
            // SelectionChanged also fires when the list is cleared, and nothing is selected at
            // that point.
            if (ListeDefauts.SelectedIndex == -1)
            {
                return;
            }

            string code = ListeDefauts.SelectedItem.ToString();

            // Pas de défaut
            if (code == string.Empty || code == "NO ERROR" || code == "P0000")
            {
                Libelle.Text = "Pas de défaut détecté";
                Code.Text = "XXXXXXXX";
                return;
            }

            // Pas de réponse exploitable
            if (code == "NO DATA")
            {
                Libelle.Text = "Pas de réponse";
                Code.Text = "Pas de réponse";
                return;
            }

            // Code constructeur ou générique, marque connue ou non
            switch ((Convert.ToInt16(E2k_gere(code)) * 1) + (Convert.ToInt16(string.IsNullOrEmpty(Functions.infosite.maker))) * 2)
            {
                // The selector is 1 when E2k_gere finds a manufacturer code and 2 when no maker is
                // set. 0 and 2 are generic codes and use Codes_E. 1 uses the chosen maker's table.
                // 3 asks the user for a maker first, then uses its table.
                case 0:
                    RequeteCodes_DTC("Codes_E", code);
                    break;
                case 1:
                    LabelMarqueChoisie.Content = "Maker: " + Functions.infosite.maker;
                    RequeteCodes_DTC(Functions.infosite.codesTable, code);
                    break;
                case 2:
                    RequeteCodes_DTC("Codes_E", code);
                    break;
                case 3:
                    // Choix du constructeur
                    Dialog_Choix_Constructeur nDialog = new Dialog_Choix_Constructeur();
                    // The dialog is expected to set Functions.infosite.maker and codesTable, which
                    // are read right after.
                    bool dialogOk = (bool) nDialog.ShowDialog();
                    LabelMarqueChoisie.Content = "Maker: " + Functions.infosite.maker;
                    RequeteCodes_DTC(Functions.infosite.codesTable, code);
                    break;
            }
        }

        private void SetPropertyThreadSafe(System.Windows.Controls.Control obj, string val)
        {
            // The cast throws for any control that is not a Label.
            Label local_obj = ((System.Windows.Controls.Label) (obj));
            local_obj.Content = val;
        }
    }
}
