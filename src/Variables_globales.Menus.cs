using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Données des pages d'accueil, du choix du constructeur et du véhicule, du menu principal et
	/// du choix de l'interface.
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Autres noms de la fonction du journal
		///</summary>
		public static void Ecriture(string texte, bool trame = false)
		{
			Log(texte, trame);
		}

		public static void refreshText(string texte, bool trame)
		{
			Log(texte, trame);
		}

		///<summary>
		/// Autres noms : interface sélectionnée, interface ouverte, protocole détecté, appareil J2534
		///</summary>
		public static Interface PcInterfaceVariante { get { return InterfaceSelectionnee; } }
		public static SerialPortClient is_adapter { get { return Adapter; } }
		public static int CustomCommandsMode { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static uint J2534_DLL { get { return ulDeviceId; } set { ulDeviceId = value; } }

		///<summary>
		/// Autres noms de « demander avant de quitter »
		///</summary>
		public static bool quit_bus_scan { get { return DemanderAvantDeQuitter; } set { DemanderAvantDeQuitter = value; } }
		public static bool v_Lance_Soft_ScanOBD { get { return DemanderAvantDeQuitter; } set { DemanderAvantDeQuitter = value; } }

		///<summary>
		/// Une interface a été choisie
		///</summary>
		public static bool InterfaceChoisie()
		{
			return InterfaceSelectionnee != Interface.Inconnue;
		}

		///<summary>
		/// La base est à recharger : la connexion SQLite n'est pas ouverte
		///</summary>
		public static bool BaseARecharger()
		{
			return Sql_con == null || Sql_con.State != ConnectionState.Open;
		}

		///<summary>
		/// Famille d'interface enregistrée (Page_Accueil) ; marqueur de l'interface USB-CAN
		///</summary>
		public static string InterfaceEnregistree;
		public static string MarqueurUsbCan;

		///<summary>
		/// Dossier du programme, où se trouve la base ObdDiagScan.DataBase
		///</summary>
		public static string appPath;
		public static string appBasePath { get { return appPath; } set { appPath = value; } }

		///<summary>
		/// Commande et lecteur de la liste des constructeurs (connexion Sql_con)
		///</summary>
		public static SQLiteCommand Sql_cmd;
		public static SQLiteDataReader Sql_Data_Reader;

		///<summary>
		/// Constructeur choisi sur la page d'accueil ou dans Dialog_Choix_Constructeur ; MenuVehicle et
		/// ConnectEtape1 y lisent le marché et l'image
		///</summary>
		public static Constructeur Constructeur_Soft_configuration = new Constructeur();

		///<summary>
		/// Nom du constructeur du véhicule
		///</summary>
		public static string brand { get { return constructeur.Var_Constr_name; } }

		///<summary>
		/// Dernier choix enregistré (base de registre SOFTWARE\ObdDiagScan) : constructeur et véhicule
		///</summary>
		public class DernierChoixConstructeur
		{
			public string Constructeur_name, Vehicule_marque, Vehicule_famille, Vehicule_energie, Vehicule_boite, Vehicule_motorisation;
		}

		public static DernierChoixConstructeur V_Constructeur = new DernierChoixConstructeur();

		///<summary>
		/// Recherche de mise à jour : liste des constructeurs connue (site lu), version publiée
		///</summary>
		public static bool Liste_Constructeurs_connu;
		public static System.Version Version_maj_soft;

		///<summary>
		/// Choix du constructeur validé
		///</summary>
		public static bool Onglet_Connexion_a_utilise;

		///<summary>
		/// Vues proposées par le menu principal ; rien ne les déclare non supportées
		///</summary>
		public static bool Read_onglet_DTC_enable = true;
		public static bool Read_onglet_DTC_unconfirmed_enable = true;
		public static bool Read_onglet_DTC_permanent_enable = true;

		///<summary>
		/// Programmes externes et identifiant passé à l'outil de scan : valeurs absentes du
		/// source, chacune vaut son propre nom
		///</summary>
		public static string PATH_CONSOLE_SCAN = "PATH_CONSOLE_SCAN";
		public static string PATH_USBCAN8970 = "PATH_USBCAN8970";
		public static string Scan_State_Login = "Scan_State_Login";

		///<summary>
		/// Autre nom du rapport de diagnostic
		///</summary>
		public static RapportDiagnostic rematchFis { get { return Rapport; } set { Rapport = value; } }

		///<summary>
		/// Crée le rapport de diagnostic s'il n'existe pas
		///</summary>
		public static void TakeVehicleImage()
		{
			if (Rapport == null)
			{
				Rapport = new RapportDiagnostic { ListeReportItem = new List<ReportItem>() };
			}
		}

		///<summary>
		/// Informations du véhicule pour le rapport
		///</summary>
		public class InformationsVehicule
		{
			public string ModeServices, Vin, Marque, TypeVehicule, Modele, Kilometrage;
		}

		public static InformationsVehicule InfosVehicule = new InformationsVehicule();
	}
}
