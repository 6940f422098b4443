using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Données partagées par plusieurs parties du programme (connexion, menus, diagnostics).
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Mode démo : aucune interface connectée, le menu renvoie vers le choix de l'interface
		///</summary>
		public static bool DemoMode = true;

		///<summary>
		/// Interface connectée ; effacé par ConnectEtape2 quand le calculateur ne supporte rien
		///</summary>
		public static bool is_adapter_connected = true;

		///<summary>
		/// Autre nom de la fonction du journal
		///</summary>
		public static void writeInTrace(string texte)
		{
			Log(texte, false);
		}

		///<summary>
		/// Choix du véhicule (Marche à Finition, MenuVehicle) et nom du protocole (NomProtocole, ConnectEtape1)
		///</summary>
		public class ChoixVehicule
		{
			public string Marche, Annee, Marque, Modele, Moteur, Finition, NomProtocole;
		}

		public static ChoixVehicule ChoixDuVehicule = new ChoixVehicule();

		///<summary>
		/// Octets d'une requête OBD écrite en hexadécimal ("01 0C", "03\r") ; null pour un texte qui
		/// n'en est pas une
		///</summary>
		public static byte[] OctetsRequete(string requete)
		{
			string hexa = (requete ?? string.Empty).Replace(" ", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
			if (hexa.Length == 0 || hexa.Length % 2 != 0 || !hexa.All(Uri.IsHexDigit))
			{
				return null;
			}
			return Enumerable.Range(0, hexa.Length / 2).Select(i => Convert.ToByte(hexa.Substring(2 * i, 2), 16)).ToArray();
		}

		///<summary>
		/// Requête OBD écrite en hexadécimal mise en trame unique ISO 15765 de 8 octets, longueur en
		/// tête ; null pour un texte qui n'en est pas une ou qui dépasse 7 octets
		///</summary>
		public static byte[] TrameUniqueISO15765(string requete)
		{
			byte[] octets = OctetsRequete(requete);
			if (octets == null || octets.Length > 7)
			{
				return null;
			}
			byte[] donnees = new byte[8];
			donnees[0] = (byte)octets.Length;
			octets.CopyTo(donnees, 1);
			return donnees;
		}

		///<summary>
		/// Port série et vitesse de l'interface
		///</summary>
		public static string comPort;
		public static int Baudrate5;

		///<summary>
		/// Numéro du protocole détecté (numérotation ELM327, voir ProtocolType)
		///</summary>
		public static int DetectedProtocol;

		///<summary>
		/// Lecture des réponses de l'interface : nombre de lignes demandées puis lues (passé par
		/// ref), état de la lecture, lignes lues (passé par out)
		///</summary>
		public static uint MessageCount;
		public static uint ReceiveStatus;
		public static ResponseLine[] Responses = new ResponseLine[8];
		public static ref uint glo_nb_msgs => ref MessageCount;
		public static ref uint RequestNbrInterfaces => ref MessageCount;
		public static uint glo_status { get { return ReceiveStatus; } set { ReceiveStatus = value; } }
		public static uint RequestPhysicalInterfacesAvailable { get { return ReceiveStatus; } set { ReceiveStatus = value; } }
		public static ref ResponseLine[] glo_msgs => ref Responses;
		public static ref ResponseLine[] RequestPhysicalInterface => ref Responses;

		///<summary>
		/// PID supportés par le calculateur (index 1 à 96)
		///</summary>
		public static bool[] PID_available = new bool[97];

		///<summary>
		/// Identifiants J2534 : appareil, canal, filtre
		///</summary>
		public static uint ulDeviceId;
		public static uint ulChannelID;
		public static uint ulFilterId;

		///<summary>
		/// Rapport de diagnostic, créé par TakeVehicleImage au premier affichage du menu principal
		///</summary>
		public static RapportDiagnostic Rapport;

		///<summary>
		/// Connexion à la base SQLite ObdDiagScan.DataBase
		///</summary>
		public static SQLiteConnection Sql_con;

		///<summary>
		/// Constructeur (ligne de la table Constructeur_Parameter)
		///</summary>
		public partial class Constructeur
		{
			public string Var_Constr_name = string.Empty;
			public string Var_Constr_reg = string.Empty;
			public string Var_Constr_image_nom_fichier = string.Empty;
			public bool Required;

			public string constructeurAlias { get { return Var_Constr_name; } }
		}

		///<summary>
		/// Liste des constructeurs lue dans la base
		///</summary>
		public static List<Constructeur> List_Constr = new List<Constructeur>();
		public static List<Constructeur> listeDesConstructeurs { get { return List_Constr; } }

		///<summary>
		/// Constructeur du véhicule (Constructeur_Soft_configuration), choisi sur la page d'accueil
		/// ou dans Dialog_Choix_Constructeur, lu par les pages des défauts
		///</summary>
		public static Constructeur constructeur { get { return Constructeur_Soft_configuration; } set { Constructeur_Soft_configuration = value; } }
	}
}
