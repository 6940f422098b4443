using ObdDiagScanWpf.Classes;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using System.Drawing;

using ZedGraph;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Logique d'interaction pour Page_Monitor.xaml
	/// </summary>
	public sealed partial class Page_Monitor : Page
	{
		private BackgroundWorker worker;
		private Window_Jauge jauge;
		private WindowsFormsZedGraph.ZedGraphUserControl myZedGraph;
		public static bool JaugeActive;
		private bool acquisitionEnCours;
		public bool Actif;
		public Messager messager;
		private string Fichiercsvdata;
		private bool enregistrementEnCours;
		private int axeEnCours;
		private int axePrecedent;
		private int[] indicesAxes;
		private bool donneesValides;
		private double valeur;
		private double tempsSec;
		private string derniereReponse;
		private int[] octets;
		private DateTime TimeReference;
		private int nombredecapture;
		private string LlisteCsvdataValue;
		private string LlisteCsvdataTitle;
		private string LlisteCsvdataUnit;
		private Classes.Trace courbe1;
		private Classes.Trace courbe2;
		private Classes.Trace courbe3;
		public bool AfficheAxe2 = true;
		public bool AfficheAxe3 = true;
		private int[] indicesModes = new int[clibMoniteurCommOBD.code_mode.Length + 1];
		private bool modesDisponibles = true;

		private delegate void DelegueDonnees(uint temps, string reponse);

		public Page_Monitor() //Le constructeur ne prend aucun paramère !!!!! RIEN !!!!!
		{
			InitializeComponent();

			messager = new Messager("Moniteur");
			axeEnCours = 0;
			// This must be the axis that comes before axis 0 in the rotation, since the first
			// reply is decoded before any request is sent.
			axePrecedent = 2;
			indicesAxes = new int[3];
			octets = new int[8];
			nombredecapture = 0;

			System.Windows.Point p1 = new System.Windows.Point(Application.Current.MainWindow.Left, Application.Current.MainWindow.Top);
			// The gauge window opens at the main window's top-left corner and shares this page's
			// Messager.
			jauge = new Window_Jauge(messager, p1);
		}

		#region Fonctions

		//Initialisation de la page : graphe, listes des modes et demarrage de l'acquisition
		private void Page_Monitor_Loaded(object sender, RoutedEventArgs e)
		{
			// Clears the navigation history so this page cannot be left by going back.
			while (NavigationService.CanGoBack)
			{
				NavigationService.RemoveBackEntry();
			}

			jauge.Show();

			WindowsFormsHost host = new WindowsFormsHost();
			myZedGraph = new WindowsFormsZedGraph.ZedGraphUserControl();
			myZedGraph.EnableZoom = true;
			host.Child = myZedGraph;
			grille001.Children.Add(host);
			// The chart is sized 20 pixels smaller than the grid in each direction, and
			// SizeChanged repeats this.
			myZedGraph.Width = Convert.ToInt16(grille001.ActualWidth) - 20;
			myZedGraph.Height = Convert.ToInt16(grille001.ActualHeight) - 20;
			myZedGraph.Refresh();

			clibMoniteurCommOBD.EcritLog("==============================");
			clibMoniteurCommOBD.EcritLog("Demarrage du moniteur");
			clibMoniteurCommOBD.EcritLog("==============================");

			int nombreModes = 0;
			modesDisponibles = true;
			int indexAxe;

			//Remplissage des listes avec les modes supportes
			for (int i = 0; i < clibMoniteurCommOBD.code_mode.Length; i++)
			{
				if (clibMoniteurCommOBD.pid_supporte[clibMoniteurCommOBD.HexaVersEntier(clibMoniteurCommOBD.code_mode[i])])
				{
					// indicesModes maps a position in the combo boxes to an index in code_mode,
					// since unsupported modes are left out of the lists.
					indicesModes[nombreModes] = i;
					cmb_axe1.Items.Add(clibMoniteurCommOBD.nom_mode[i]);
					cmb_axe2.Items.Add(clibMoniteurCommOBD.nom_mode[i]);
					cmb_axe3.Items.Add(clibMoniteurCommOBD.nom_mode[i]);
					nombreModes++;
				}
			}

			// With nothing supported, a placeholder entry maps to mode 0 so the labels and curves
			// below can still be built. Acquisition is then not started.
			if (nombreModes == 0)
			{
				cmb_axe1.Items.Add("Aucun mode");
				cmb_axe2.Items.Add("Aucun mode");
				cmb_axe3.Items.Add("Aucun mode");
				indicesModes[nombreModes] = 0;
				modesDisponibles = false;
			}

			// Setting SelectedIndex raises the SelectionChanged handler, which already sets
			// indicesAxes and the curve; the lines below set them again.
			cmb_axe1.SelectedIndex = 0;
			lbl_cmb_axe1.Content = clibMoniteurCommOBD.nom_mode_explications[indicesModes[0]];
			indicesAxes[0] = indicesModes[0];
			courbe1 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[indicesModes[0]], clibMoniteurCommOBD.nom_mode_explications[indicesModes[0]]);

			// Keeps the selected index inside the list. With a single supported mode, all three
			// axes show it.
			indexAxe = Math.Min(1, cmb_axe2.Items.Count - 1);
			cmb_axe2.SelectedIndex = indexAxe;
			lbl_cmb_axe2.Content = clibMoniteurCommOBD.nom_mode_explications[indicesModes[indexAxe]];
			indicesAxes[1] = indicesModes[indexAxe];
			courbe2 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[indicesModes[indexAxe]], clibMoniteurCommOBD.nom_mode_explications[indicesModes[indexAxe]]);

			indexAxe = Math.Min(2, cmb_axe3.Items.Count - 1);
			cmb_axe3.SelectedIndex = indexAxe;
			lbl_cmb_axe3.Content = clibMoniteurCommOBD.nom_mode_explications[indicesModes[indexAxe]];
			indicesAxes[2] = indicesModes[indexAxe];
			courbe3 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[indicesModes[indexAxe]], clibMoniteurCommOBD.nom_mode_explications[indicesModes[indexAxe]]);

			RaffraichitGraph();

			if (modesDisponibles)
			{
				clibMoniteurCommOBD.Liaison.Initialise();
				acquisitionEnCours = true;
				jauge.Show();
				JaugeActive = true;

				worker = new BackgroundWorker();
				worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
				worker.RunWorkerAsync();

				btn_enregistreData.IsEnabled = true;
				return;
			}

			MessageBox.Show("Aucun mode disponible", "Moniteur", MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		//Boucle d'acquisition : lit la reponse precedente et envoie la requete suivante
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			DelegueDonnees traitement = new DelegueDonnees(TraiteLesDonnees);

			while (acquisitionEnCours)
			{
				// The reply read here answers the request sent on the previous pass, so it is
				// decoded against axePrecedent. On the first pass no request has gone out yet, and
				// axePrecedent starts at 2, the axis that comes before 0 in the rotation.
				var reponse = clibMoniteurCommOBD.LitReponse();
				// Invoke blocks until TraiteLesDonnees has run on the UI thread, so axePrecedent
				// cannot move on before the reply is decoded.
				this.Dispatcher.Invoke(traitement, new object[] { reponse.Temps, reponse.Texte });

				string requete;
				string code = clibMoniteurCommOBD.code_mode[indicesAxes[axeEnCours]];
				// The voltage entry uses its own request, and every other entry is requested by
				// its mode code.
				if (code == "CODE_TENSION")
				{
					requete = "REQUETE_TENSION";
				}
				else
				{
					requete = "REQUETE_MODE " + clibMoniteurCommOBD.code_mode[indicesAxes[axeEnCours]];
				}

				clibMoniteurCommOBD.Liaison.Envoie(requete);
				clibMoniteurCommOBD.EcritLog("Envoi : " + requete);

				// This is updated only after the send, so the next reply read is paired with the
				// axis just requested.
				axePrecedent = axeEnCours;

				// Axis 0 is polled on every cycle. Axes 1 and 2 are skipped while their check
				// boxes are cleared, and with both cleared every request is for axis 0.
				switch (axeEnCours)
				{
					case 0:
						if (AfficheAxe2)
						{
							axeEnCours = 1;
						}
						else if (AfficheAxe3)
						{
							axeEnCours = 2;
						}
						else
						{
							axeEnCours = 0;
						}
						break;
					case 1:
						if (AfficheAxe3)
						{
							axeEnCours = 2;
						}
						else
						{
							axeEnCours = 0;
						}
						break;
					case 2:
						axeEnCours = 0;
						break;
				}
			}
		}

		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			clibMoniteurCommOBD.EcritLog("Fin du thread d'acquisition");
		}

		private void Graph()
		{
			try
			{
				PointPairList Courbe1PP = new PointPairList();

				int npoints = 0;
				int offset ;

				//Enleve les courbes en cours
				ZedGraph.GraphPane pane = myZedGraph.GraphPane;
				pane.CurveList.Clear();

				Courbe1PP.Clear();

				//Parametres de la trace principale
				pane.XAxis.Title.Text = "Temps (sec)";

				int T;
				//Index de la courbe sélectionnée
				T = cmb_courbe.SelectedIndex;

				string titre = string.Empty;

				// Only the curve chosen in cmb_courbe is drawn, while the other two keep
				// collecting points.
				switch (T)
				{
					case 0: titre = "Courbe_1";
						pane.Title.Text = courbe1.Titre();
						pane.YAxis.Title.Text = courbe1.Unité();
						npoints = courbe1.Mesures().Count;

						if (npoints == 0) 
							return;

						clibMoniteurCommOBD.EcritLog("Max = " + npoints.ToString());

						// Only points from the last 60 seconds are drawn. offset is the first
						// index whose time is later than the last time minus 60. With one point
						// per second up to 70 s, offset is 11 and points 11 to 70 are drawn. Times
						// must be in ascending order.
						if (courbe1.Temps()[npoints - 1] > 60.0)
						{
							offset = 0;
							foreach (double valeurTemps in courbe1.Temps())
							{
								if (valeurTemps > (courbe1.Temps()[npoints - 1] - 60.0)) 
									break;
								
								offset++;
							}

							for (int i = offset; i < npoints; i++)
							{
								Courbe1PP.Add(courbe1.Temps()[i], courbe1.Mesures()[i]);
							}
						}
						else
						{
							for (int i = 0; i < npoints; i++)
							{
								Courbe1PP.Add(courbe1.Temps()[i], courbe1.Mesures()[i]);
							}
						}

						break;
					case 1: titre = "Courbe_2";
						pane.Title.Text = courbe2.Titre();
						pane.YAxis.Title.Text = courbe2.Unité();
						npoints = courbe2.Mesures().Count;

						if (npoints == 0)
							return;

						clibMoniteurCommOBD.EcritLog("Max = " + npoints.ToString());

						if (courbe2.Temps()[npoints - 1] > 60.0)
						{
							offset = 0;
							foreach (double valeurTemps in courbe2.Temps())
							{
								if (valeurTemps > (courbe2.Temps()[npoints - 1] - 60.0))
									break;
								offset++;
							}
							for (int i = offset; i < npoints; i++)
							{
								Courbe1PP.Add(courbe2.Temps()[i], courbe2.Mesures()[i]);
							}
						}
						else
						{
							for (int i = 0; i < npoints; i++)
							{
								Courbe1PP.Add(courbe2.Temps()[i], courbe2.Mesures()[i]);
							}
						}

						break;
					case 2: titre = "Courbe_3";
						pane.Title.Text = courbe3.Titre();
						pane.YAxis.Title.Text = courbe3.Unité();
						npoints = courbe3.Mesures().Count;

						if (npoints == 0)
							return;

						clibMoniteurCommOBD.EcritLog("Max = " + npoints.ToString());

						if (courbe3.Temps()[npoints - 1] > 60.0)
						{
							offset = 0;
							foreach (double valeurTemps in courbe3.Temps())
							{
								if (valeurTemps > (courbe3.Temps()[npoints - 1] - 60.0))
									break;

								offset++;
							}
							for (int i = offset; i < npoints; i++)
							{
								Courbe1PP.Add(courbe3.Temps()[i], courbe3.Mesures()[i]);
							}
						}
						else
						{
							for (int i = 0; i < npoints; i++)
							{
								Courbe1PP.Add(courbe3.Temps()[i], courbe3.Mesures()[i]);
							}
						}

						break;
				}

				pane.AddCurve(titre, Courbe1PP, Color.Red, SymbolType.None);
				// Show the axis grids
				pane.XAxis.MajorGrid.IsVisible = true;
				pane.YAxis.MajorGrid.IsVisible = true;
				pane.YAxis.Scale.FontSpec.FontColor = System.Drawing.Color.Black;
				pane.YAxis.Title.FontSpec.FontColor = System.Drawing.Color.Black;
				pane.YAxis.MajorGrid.IsZeroLine = true;
				pane.XAxis.MajorGrid.IsZeroLine = true;

				pane.YAxis.Scale.MinAuto = true;
				pane.YAxis.Scale.MaxAuto = true;
				pane.XAxis.Scale.MinAuto = false;
				pane.XAxis.Scale.MaxAuto = false;

				if (Courbe1PP.Count == 0)
					return;

				// Under 60 s the X axis stays fixed at 0 to 60. After that it slides: a last point
				// at 75.4 s gives 15.4 to 76.
				if (Courbe1PP[Courbe1PP.Count - 1].X < 60.0)
				{
					pane.XAxis.Scale.Min = 0.0;
					pane.XAxis.Scale.Max = 60.0;
				}
				else
				{
					pane.XAxis.Scale.Max = Math.Round(Courbe1PP[((int)Courbe1PP.Count) - 1].X) + 1.0;
					pane.XAxis.Scale.Min = Courbe1PP[((int)Courbe1PP.Count) - 1].X - 60.0;
				}

				// Fill the axis background with a gradient
				pane.Fill = new Fill(System.Drawing.Color.White, System.Drawing.Color.LightGray, 45.0f);
				// Add a text item to the pane
				TextObj LeTemps = new TextObj("Temps en sec", 0.20, 0.30, CoordType.PaneFraction);
				LeTemps.Location.AlignH = AlignH.Center;
				LeTemps.Location.AlignV = AlignV.Bottom;
				pane.GraphObjList.Add(LeTemps);

				myZedGraph.Rafraichit_Toi();
			}
			catch { }
		}

		private void Cmb_axe1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmb_axe1.SelectedIndex == -1) return;
			int index = indicesModes[cmb_axe1.SelectedIndex];
			indicesAxes[0] = index;
			cmb_axe1.Text = clibMoniteurCommOBD.nom_mode[index];
			lbl_cmb_axe1.Content = clibMoniteurCommOBD.nom_mode_explications[index];
			txt_cmb_axe1.Text = string.Empty;
			// A new, empty Trace replaces the old one, so the history of this axis is dropped when
			// its reading changes.
			courbe1 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[index], clibMoniteurCommOBD.nom_mode_explications[index]);
			// Sends the gauge window the name, explanation, maximum, minimum and test type,
			// separated by three spaces.
			Data d = new Data("New courbe = " + clibMoniteurCommOBD.nom_mode[index] + "   " + clibMoniteurCommOBD.nom_mode_explications[index] + "   " + clibMoniteurCommOBD.PID_MAX[index].ToString() +"   " + clibMoniteurCommOBD.PID_MIN[index].ToString() +"   " +clibMoniteurCommOBD.type_de_test[index].ToString());
			messager.EnvoiedesDonnees(d);
		}

		private void Cmb_axe2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmb_axe2.SelectedIndex == -1) return;
			int index = indicesModes[cmb_axe2.SelectedIndex];
			indicesAxes[1] = index;
			cmb_axe2.Text = clibMoniteurCommOBD.nom_mode[index];
			lbl_cmb_axe2.Content = clibMoniteurCommOBD.nom_mode_explications[index];
			txt_cmb_axe2.Text = string.Empty;
			courbe2 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[index], clibMoniteurCommOBD.nom_mode_explications[index]);
			Data d = new Data("New courbe = " + clibMoniteurCommOBD.nom_mode[index] + "   " + clibMoniteurCommOBD.nom_mode_explications[index] + "   " + clibMoniteurCommOBD.PID_MAX[index].ToString() + "   " + clibMoniteurCommOBD.PID_MIN[index].ToString() + "   " + clibMoniteurCommOBD.type_de_test[index].ToString());
			messager.EnvoiedesDonnees(d);
		}

		private void Cmb_axe3_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cmb_axe3.SelectedIndex == -1) return;
			int index = indicesModes[cmb_axe3.SelectedIndex];
			indicesAxes[2] = index;
			cmb_axe3.Text = clibMoniteurCommOBD.nom_mode[index];
			lbl_cmb_axe3.Content = clibMoniteurCommOBD.nom_mode_explications[index];
			txt_cmb_axe3.Text = string.Empty;
			courbe3 = new Classes.Trace(clibMoniteurCommOBD.nom_mode[index], clibMoniteurCommOBD.nom_mode_explications[index]);
			Data d = new Data("New courbe = " + clibMoniteurCommOBD.nom_mode[index] + "   " + clibMoniteurCommOBD.nom_mode_explications[index] + "   " + clibMoniteurCommOBD.PID_MAX[index].ToString() + "   " + clibMoniteurCommOBD.PID_MIN[index].ToString() + "   " + clibMoniteurCommOBD.type_de_test[index].ToString());
			messager.EnvoiedesDonnees(d);
		}

		private void OnDataReceiveString(UInt32 Stopwatch, string Tof) 
		{
			//Transforme les donnees de millisec en sec
			tempsSec = Convert.ToDouble(Stopwatch) / 1000;

			//On vire les blancs de debut et fin si il y en a (car on va analyser les caractères)
			Tof = Tof.Trim();
			//On met en memoire le resultat de la requete
			derniereReponse = Tof;

			//Creation d'une variable temporaire en mémoire
			string s = Tof;

			// An empty reply marks the data invalid and leaves every curve unchanged.
			if (Tof == string.Empty)//Les données sont Nulles
			{
				donneesValides = false;	//Active la variable pour dire que les données en retour sont fausse
				valeur = 0.0;		//Reset de la valeur du retour

				return;
			}

			int GH_int = clibMoniteurCommOBD.niveau_mesure[indicesAxes[axePrecedent]];

			//Controle taille de la chaine recu par rapport au mode envoyé
			int taillemax = 5 + 3 * GH_int;
			if (Tof.Length < taillemax)
			{
				donneesValides = false;
				valeur = 0.0;

				return;
			}

			// The header must echo the mode requested for that axis. A reply to a mode the axis no
			// longer has selected is rejected here.
			string v1 = Tof.Substring(0, 5);
			string v2 = "41 " + clibMoniteurCommOBD.code_mode[indicesAxes[axePrecedent]];

			if (v1 != v2)
			{
				donneesValides = false;
				valeur = 0.0;

				return;
			}

			// This skips the header and the space after it, so byte i starts at 3 * i.
			s = Tof.Substring(6, Tof.Length - 6);

			// octets holds 8 entries, so niveau_mesure must not exceed 8 for any mode.
			for (int i = 0; i < GH_int; i++)
			{
				octets[i] = clibMoniteurCommOBD.HexaVersEntier(s.Substring(3 * i, 2));
			}

			int nombreMode = clibMoniteurCommOBD.HexaVersEntier(clibMoniteurCommOBD.code_mode[indicesAxes[axePrecedent]]);
			// Every divisor is a double, so the fraction is kept: mode 0x04 with 128 gives
			// 12800 / 255.0 = 50.2, and 0x0C with 1A F9 gives 6905 / 4.0 = 1726.25.
			switch (nombreMode)
			{
				case 0x04: valeur = octets[0] * 100 / 255.0; break;
				case 0x05: valeur = octets[0] - 40; break;
				case 0x06: valeur = (octets[0] - 128) * 100 / 128.0; break;
				case 0x07: valeur = (octets[0] - 128) * 100 / 128.0; break;
				case 0x08: valeur = (octets[0] - 128) * 100 / 128.0; break;
				case 0x09: valeur = (octets[0] - 128) * 100 / 128.0; break;
				case 0x0A: valeur = octets[0] * 3; break;
				case 0x0B: valeur = octets[0]; break;
				case 0x0C: valeur = (octets[0] * 256 + octets[1]) / 4.0; break;
				case 0x0D: valeur = octets[0]; break;
				case 0x0E: valeur = octets[0] / 2.0 - 64; break;
				case 0x0F: valeur = octets[0] - 40; break;
				case 0x10: valeur = (256 * octets[0] + octets[1]) / 100.0; break;
				case 0x11: valeur = octets[0] * 100 / 255.0; break;
				case 0x14: valeur = octets[0] * 0.005; break;
				case 0x15: valeur = octets[0] * 0.005; break;
				case 0x16: valeur = octets[0] * 0.005; break;
				case 0x17: valeur = octets[0] * 0.005; break;
				case 0x18: valeur = octets[0] * 0.005; break;
				case 0x19: valeur = octets[0] * 0.005; break;
				case 0x1A: valeur = octets[0] * 0.005; break;
				case 0x1B: valeur = octets[0] * 0.005; break;
				case 0x1F: valeur = octets[0] * 256 + octets[1]; break;
				case 0x21: valeur = octets[0] * 256 + octets[1]; break;
				case 0x22: valeur = (octets[0] * 256 + octets[1]) * 0.079; break;
				case 0x23: valeur = (octets[0] * 256 + octets[1]) * 10; break;
				case 0x24: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x25: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x26: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x27: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x28: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x29: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x2A: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x2B: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x2C: valeur = octets[0] * 100 / 255.0; break;
				case 0x2D: valeur = octets[0] * 0.78125 - 100; break;
				case 0x2E: valeur = octets[0] * 100 / 255.0; break;
				case 0x2F: valeur = octets[0] * 100 / 255.0; break;
				case 0x31: valeur = octets[0] * 256 + octets[1]; break;
				case 0x32: valeur = (octets[0] * 256 + octets[1]) / 4.0 + 8.192; break;
				case 0x33: valeur = octets[0]; break;
				case 0x34: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x35: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x36: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x37: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x38: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x39: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x3A: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x3B: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x3C: valeur = (octets[0] * 256 + octets[1]) / 10.0 - 40; break;
				case 0x3D: valeur = (octets[0] * 256 + octets[1]) / 10.0 - 40; break;
				case 0x3E: valeur = (octets[0] * 256 + octets[1]) / 10.0 - 40; break;
				case 0x3F: valeur = (octets[0] * 256 + octets[1]) / 10.0 - 40; break;
				case 0x42: valeur = (octets[0] * 256 + octets[1]) / 1000.0; break;
				case 0x43: valeur = (octets[0] * 256 + octets[1]) * 100 / 255.0; break;
				case 0x44: valeur = (octets[0] * 256 + octets[1]) * 0.0000305; break;
				case 0x45: valeur = octets[0] * 100 / 255.0; break;
				case 0x46: valeur = octets[0] - 40; break;
				case 0x47: valeur = octets[0] * 100 / 255.0; break;
				case 0x48: valeur = octets[0] * 100 / 255.0; break;
				case 0x49: valeur = octets[0] * 100 / 255.0; break;
				case 0x4A: valeur = octets[0] * 100 / 255.0; break;
				case 0x4B: valeur = octets[0] * 100 / 255.0; break;
				case 0x4C: valeur = octets[0] * 100 / 255.0; break;
				case 0x4D: valeur = octets[0] * 256 + octets[1]; break;
				case 0x50: valeur = octets[0] * 100 / 255.0; break;
				// A mode not listed here yields 0.0, and that value is still plotted and recorded
				// as valid.
				default: valeur = 0.0; break;
			}

			//Axe
			switch (axePrecedent)
			{
				case 0:
					txt_cmb_axe1.Text = valeur.ToString();

					courbe1.Ajouteladatepossedeunemesure(tempsSec, valeur);

					if (JaugeActive)
					{
						Data d = new Data("New donnees = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_1" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;

				case 1:
					txt_cmb_axe2.Text = valeur.ToString();
					courbe2.Ajouteladatepossedeunemesure(tempsSec, valeur);

					if (JaugeActive)
					{
						Data d = new Data("New donnees_1 = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_2" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;

				case 2:
					txt_cmb_axe3.Text = valeur.ToString();
					courbe3.Ajouteladatepossedeunemesure(tempsSec, valeur);

					clibMoniteurCommOBD.EcritLog("Courbe_1" + tempsSec.ToString() + "<=>" + valeur.ToString());

					if (JaugeActive)
					{
						Data d = new Data("New donnees_2 = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_3" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;
			}

			Graph();

			//Ecriture des datas dans un fichier texte
			if (enregistrementEnCours)
			{
				string csvdata_string;

				DateTime timestamp = DateTime.Now;
				// Seconds since recording started, built from the date fields. From 10:59:58.900
				// to 11:00:01.200 this gives 3600 - 3540 - 57 - 0.7 = 2.3.
				double cssdata = (timestamp.Day - TimeReference.Day) * 24 * 3600 + (timestamp.Hour - TimeReference.Hour) * 3600 + (timestamp.Minute - TimeReference.Minute) * 60 +
				(timestamp.Second - TimeReference.Second) + (timestamp.Millisecond - TimeReference.Millisecond) / 1000.0;

				// Values, titles and units are buffered separately, and each group is written in
				// that order on the row.
				LlisteCsvdataValue = LlisteCsvdataValue + valeur.ToString() + ";";
				LlisteCsvdataTitle = LlisteCsvdataTitle + clibMoniteurCommOBD.nom_mode_explications[indicesAxes[axePrecedent]] + ";";
				LlisteCsvdataUnit = LlisteCsvdataUnit + clibMoniteurCommOBD.nom_mode[indicesAxes[axePrecedent]] + ";";

				// One row is written every third capture (counter 0, 1, 2), counted regardless of
				// axis. With axes unchecked, a row can hold the same axis several times.
				if (nombredecapture == 2)
				{
					csvdata_string = cssdata + ";" + LlisteCsvdataValue + LlisteCsvdataTitle + LlisteCsvdataUnit;

					// The file is reopened in append mode and closed for every row, so rows
					// already written stay in the file if the program stops.
					StreamWriter sw = new StreamWriter(Fichiercsvdata, true);
					sw.WriteLine(csvdata_string);
					sw.Close();

					LlisteCsvdataUnit = string.Empty;
					LlisteCsvdataTitle = string.Empty;
					LlisteCsvdataValue = string.Empty;

					nombredecapture = 0;
				}
				else
				{
					nombredecapture++;
				}
			}

			donneesValides = true;
		}

		private void OnDataReceive(UInt32 Stopwatch, string Tof)
		{
			//Transforme les donnees de millisec en sec
			tempsSec = Convert.ToDouble(Stopwatch) / 1000;

			//On vire les blancs de debut et fin si il y en a (car on va analyser les caractères)
			Tof = Tof.Trim();
			//On met en memoire le resultat de la requete
			derniereReponse = Tof;

			//Creation d'une variable temporaire en mémoire
			string s = Tof;

			if (Tof == string.Empty)//Les données sont Nulles
			{
				donneesValides = false;	//Active la variable pour dire que les données en retour sont fausse
				valeur = 0.0;	//Reset de la valeur du retour

				return;
			}

			int GH_int = clibMoniteurCommOBD.niveau_mesure[indicesAxes[axePrecedent]];

			//Controle taille de la chaine recu par rapport au mode envoyé
			int taillemax = 4;
			// A voltage reply such as "12.4V" must hold at least 4 characters, a 'V' and a '.'.
			if (Tof.Length < taillemax)
			{
				donneesValides = false;
				valeur = 0.0;

				return;
			}
			//On détecte si les caractères "V" et "." sont dans la chaine de caractère du retour
			if (!Tof.Contains("V") | !Tof.Contains("."))
			{
				donneesValides = false;
				valeur = 0.0;

				return;
			}

			//String traitée
			s = Tof.Replace('V', ' ').Trim();

			try
			{
				//Splitte la chaine en rapport du caractère "."
				string[] Str_split = s.Split(new char[] { Convert.ToChar(".") });

				//Convertit les deux caractères en double
				valeur = Convert.ToDouble(Str_split[1]);
				//Divise la deuxième partie du caractère
				valeur /= 10;
				//Ajoute la première partie du caractère
				valeur += Convert.ToDouble(Str_split[0]);
			}
			catch 
			{
				donneesValides = false;
				valeur = 0.0;

				return;
			}
			
			switch (axePrecedent)
			{
				case 0:
					txt_cmb_axe1.Text = valeur.ToString();
					courbe1.Ajouteladatepossedeunemesure(tempsSec, valeur);

					if (JaugeActive)
					{
						Data d = new Data("New donnees = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_1" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;
				case 1:
					txt_cmb_axe2.Text = valeur.ToString();
					courbe2.Ajouteladatepossedeunemesure(tempsSec, valeur);

					if (JaugeActive)
					{
						Data d = new Data("New donnees_1 = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_2" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;

				case 2:
					txt_cmb_axe3.Text = valeur.ToString();
					courbe3.Ajouteladatepossedeunemesure(tempsSec, valeur);

					clibMoniteurCommOBD.EcritLog("Courbe_1" + tempsSec.ToString() + "<=>" + valeur.ToString());

					if (JaugeActive)
					{
						Data d = new Data("New donnees_2 = " + valeur.ToString());
						messager.EnvoiedesDonnees(d);
					}

					clibMoniteurCommOBD.EcritLog("Courbe_3" + tempsSec.ToString() + "<=>" + valeur.ToString());
					break;
			}

			Graph();

			if (enregistrementEnCours)
			{
				string csvdata_string;

				DateTime timestamp = DateTime.Now;
				double cssdata = (timestamp.Day - TimeReference.Day) * 24 * 3600 + (timestamp.Hour - TimeReference.Hour) * 3600 + (timestamp.Minute - TimeReference.Minute) * 60 +
				(timestamp.Second - TimeReference.Second) + (timestamp.Millisecond - TimeReference.Millisecond) / 1000.0;

				LlisteCsvdataValue = LlisteCsvdataValue + valeur.ToString() + ";";
				LlisteCsvdataTitle = LlisteCsvdataTitle + clibMoniteurCommOBD.nom_mode_explications[indicesAxes[axePrecedent]] + ";";
				LlisteCsvdataUnit = LlisteCsvdataUnit + clibMoniteurCommOBD.nom_mode[indicesAxes[axePrecedent]] + ";";

				if (nombredecapture == 2)
				{
					csvdata_string = cssdata + ";" + LlisteCsvdataValue + LlisteCsvdataTitle + LlisteCsvdataUnit;

					StreamWriter sw = new StreamWriter(Fichiercsvdata, true);
					sw.WriteLine(csvdata_string);
					sw.Close();

					LlisteCsvdataUnit = string.Empty;
					LlisteCsvdataTitle = string.Empty;
					LlisteCsvdataValue = string.Empty;
					
					nombredecapture = 0;
				}
				else
				{
					nombredecapture++;
				}
			}

			donneesValides = true;
		}

		private void jaugecomparatif_Closed(object sender, RoutedEventArgs e)
		{
			jauge.Close();
			// The worker checks this flag only at the top of its loop, so the pass under way still
			// reads, decodes and sends once more.
			acquisitionEnCours = false;

			clibMoniteurCommOBD.EcritLog("Fermeture d'un thread : Jauge");
		}

		private void TraiteLesDonnees(UInt32 Stopwatch, string Tof)
		{
			//Capture uniquement les Float
			if (clibMoniteurCommOBD.niveau_mesure[indicesAxes[axePrecedent]] == 0) //Comparaison du type de la donnee.
			{
				OnDataReceive(Stopwatch, Tof);
			}
			else
			{
				OnDataReceiveString(Stopwatch, Tof);
			}

			// donneesValides is set by the decoder just called, and only valid values are logged
			// together with their reply.
			if (donneesValides)
			{ 
				clibMoniteurCommOBD.EcritLog("Variable " + derniereReponse + "<=>" + valeur.ToString());
			}
			else
			{
				clibMoniteurCommOBD.EcritLog("Variable non valide<=> " + derniereReponse);
			}

		}

		//Demarre l'enregistrement
		private void Btn_enregistreData_Click(object sender, RoutedEventArgs e)
		{
				if (!enregistrementEnCours)
				{
					SaveFileDialog sfd = new SaveFileDialog();
					sfd.Filter = "Fichier CSV(*.csv)|*.csv";
					sfd.Title = "Ouvre un dossier pour la sauvegarde des données";
					sfd.RestoreDirectory = true;
					if (sfd.ShowDialog() == true)
					{
						Fichiercsvdata = sfd.FileName;
						// Deleting and then creating leaves an empty file, so a new recording
						// never appends to an old one.
						File.Delete(sfd.FileName); // Si le fichier existe on l'efface !!!
						FileStream Fichier = File.Create(sfd.FileName); //On cree le fichier
						Fichier.Close();
						enregistrementEnCours = true;
						MyImage001.Source = (System.Windows.Media.ImageSource)this.FindResource("Image1");

						// Reference for the elapsed-time column of the CSV rows.
						TimeReference = DateTime.Now;
					}
				}
				else
				{
					enregistrementEnCours = false;
					MyImage001.Source = MyImage001.Source = (System.Windows.Media.ImageSource)this.FindResource("Image2");
				}
		}

		//Retour au menu principal
		private void Quitter_Moniteur(object sender, RoutedEventArgs e)
		{
			acquisitionEnCours = false;
			JaugeActive = false;
			jauge.Close();

			MenuPrincipal Menu = new MenuPrincipal();

			this.NavigationService.Navigate(Menu);
		}

		//Fonction pour redimensionner le GRAPHE si on modifie la taille de la fenetre
		private void Page_Monitor_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				myZedGraph.Width = Convert.ToInt16(grille001.ActualWidth) - 20;
				myZedGraph.Height= Convert.ToInt16(grille001.ActualHeight) - 20;
				myZedGraph.Refresh();
			}catch { }
		}

		private void RaffraichitGraph()
		{ 
			ZedGraph.GraphPane pane = myZedGraph.GraphPane;

			// Enleve toute les courbes de l'ecran
			pane.CurveList.Clear();

			pane.Title.Text = courbe1.Titre();

			pane.XAxis.Title.Text = "Temps (sec)";
			pane.YAxis.Title.Text = courbe1.Unité();
		}

#region Button

		/// <summary>
		/// Unchecking axis 2 takes it out of the polling rotation. Axis 1 has no such handler and
		/// is always polled.
		/// </summary>
		private void Label_Click_1(object sender, RoutedEventArgs e)
		{
			AfficheAxe2 = false;
			
		}

		private void Label_Click_2(object sender, RoutedEventArgs e)
		{
			AfficheAxe3 = false;
		}

		private void Label_Click_3(object sender, RoutedEventArgs e)
		{
			AfficheAxe2 = true;
		}

		private void Label_Click_4(object sender, RoutedEventArgs e)
		{
			AfficheAxe3 = true;
		}

		private void Cmb_axe3_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
		{
			// Showing curve 2 or 3 checks its box again, which puts the shown curve back in the
			// polling rotation.
			int index = cmb_courbe.SelectedIndex;

			if (index == 1)
			{
				if (chk_axe2.IsChecked == false)
				{
					chk_axe2.IsChecked = true;
				}
			}

			if (index == 2)
			{
				if (chk_axe3.IsChecked == false)
				{
					chk_axe3.IsChecked = true;
				}
			}
		}

#endregion

#endregion

	}
}
