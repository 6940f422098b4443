using System;
using System.Globalization;
using System.Linq;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Données et fonctions du freeze frame (Page_Freeze), du moniteur (Page_Monitor) et des jauges
	/// (Window_Jauge), sous les noms de ces pages.
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Interface sélectionnée : autres noms de InterfaceSelectionnee
		///</summary>
		public static Interface ActiveInterface { get { return InterfaceSelectionnee; } }

		///<summary>
		/// Interface série ouverte : autres noms de Adapter
		///</summary>
		public static SerialPortClient ActiveDevice { get { return Adapter; } }
		public static SerialPortClient jbSerialPort { get { return Adapter; } }

		///<summary>
		/// Rapport de diagnostic : autres noms de Rapport
		///</summary>
		public static RapportDiagnostic RapportEnCours { get { return Rapport; } }
		public static RapportDiagnostic liste_enregistre { get { return Rapport; } }

		///<summary>
		/// Autres noms de la fonction du journal
		///</summary>
		public static void PauseProtocole(string texte, bool trame)
		{
			Log(texte, trame);
		}

		public static void texte_bargraph(string texte, bool trame)
		{
			Log(texte, trame);
		}

		public static void BoiteMessage(string texte, bool trame)
		{
			Log(texte, trame);
		}

		///<summary>
		/// Autres noms de la conversion d'un texte hexadécimal en entier
		///</summary>
		public static int ConvHexInt(string hexa)
		{
			return Convert_Hexa_Decimal(hexa);
		}

		public static int Analyse_string(string hexa)
		{
			return Convert_Hexa_Decimal(hexa);
		}

		///<summary>
		/// Attente maximale d'une réponse du calculateur, en ms (boîtier USB-CAN, J2534, série) ;
		/// réglage fixe, aucune page ne l'écrit
		///</summary>
		public static uint TimeOut = 1000;
		public static uint modeX { get { return TimeOut; } set { TimeOut = value; } }

		///<summary>
		/// Préfixe des requêtes du moniteur : mode 01 (données courantes, SAE J1979)
		///</summary>
		public static string cmd_mod_ = "01";

		///<summary>
		/// Table des PID du mode 01 (SAE J1979) que les deux pages savent décoder, une ligne par PID :
		/// code hexadécimal ; libellé ; unité ; nombre d'octets de la réponse ; minimum, maximum et
		/// nombre de divisions de la jauge
		///</summary>
		private static readonly string[] tablePID =
		{
			"04;Charge calculée du moteur;%;1;0;100;10",
			"05;Température du liquide de refroidissement;°C;1;-40;215;5",
			"06;Correction de carburant court terme - banc 1;%;1;-100;100;10",
			"07;Correction de carburant long terme - banc 1;%;1;-100;100;10",
			"08;Correction de carburant court terme - banc 2;%;1;-100;100;10",
			"09;Correction de carburant long terme - banc 2;%;1;-100;100;10",
			"0A;Pression du carburant;kPa;1;0;765;5",
			"0B;Pression absolue du collecteur d'admission;kPa;1;0;255;5",
			"0C;Régime moteur;tr/min;2;0;8000;8",
			"0D;Vitesse du véhicule;km/h;1;0;255;5",
			"0E;Avance à l'allumage;°;1;-64;64;8",
			"0F;Température de l'air d'admission;°C;1;-40;215;5",
			"10;Débit d'air massique;g/s;2;0;655;5",
			"11;Position du papillon;%;1;0;100;10",
			"14;Sonde à oxygène 1 - tension;V;2;0;1.275;5",
			"15;Sonde à oxygène 2 - tension;V;2;0;1.275;5",
			"16;Sonde à oxygène 3 - tension;V;2;0;1.275;5",
			"17;Sonde à oxygène 4 - tension;V;2;0;1.275;5",
			"18;Sonde à oxygène 5 - tension;V;2;0;1.275;5",
			"19;Sonde à oxygène 6 - tension;V;2;0;1.275;5",
			"1A;Sonde à oxygène 7 - tension;V;2;0;1.275;5",
			"1B;Sonde à oxygène 8 - tension;V;2;0;1.275;5",
			"1F;Temps depuis le démarrage du moteur;s;2;0;65535;5",
			"21;Distance parcourue avec le témoin MIL allumé;km;2;0;65535;5",
			"22;Pression de la rampe de carburant (relative);kPa;2;0;5177;5",
			"23;Pression de la rampe de carburant;kPa;2;0;655350;5",
			"24;Sonde à oxygène 1 - rapport d'équivalence;lambda;4;0;2;4",
			"25;Sonde à oxygène 2 - rapport d'équivalence;lambda;4;0;2;4",
			"26;Sonde à oxygène 3 - rapport d'équivalence;lambda;4;0;2;4",
			"27;Sonde à oxygène 4 - rapport d'équivalence;lambda;4;0;2;4",
			"28;Sonde à oxygène 5 - rapport d'équivalence;lambda;4;0;2;4",
			"29;Sonde à oxygène 6 - rapport d'équivalence;lambda;4;0;2;4",
			"2A;Sonde à oxygène 7 - rapport d'équivalence;lambda;4;0;2;4",
			"2B;Sonde à oxygène 8 - rapport d'équivalence;lambda;4;0;2;4",
			"2C;EGR commandé;%;1;0;100;10",
			"2D;Erreur EGR;%;1;-100;100;10",
			"2E;Purge évaporative commandée;%;1;0;100;10",
			"2F;Niveau de carburant;%;1;0;100;10",
			"31;Distance depuis l'effacement des codes;km;2;0;65535;5",
			"32;Pression de vapeur du système d'évaporation;Pa;2;0;16392;8",
			"33;Pression barométrique;kPa;1;0;255;5",
			"34;Sonde à oxygène 1 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"35;Sonde à oxygène 2 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"36;Sonde à oxygène 3 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"37;Sonde à oxygène 4 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"38;Sonde à oxygène 5 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"39;Sonde à oxygène 6 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"3A;Sonde à oxygène 7 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"3B;Sonde à oxygène 8 - rapport d'équivalence (courant);lambda;4;0;2;4",
			"3C;Température du catalyseur banc 1 - sonde 1;°C;2;-40;1000;8",
			"3D;Température du catalyseur banc 2 - sonde 1;°C;2;-40;1000;8",
			"3E;Température du catalyseur banc 1 - sonde 2;°C;2;-40;1000;8",
			"3F;Température du catalyseur banc 2 - sonde 2;°C;2;-40;1000;8",
			"42;Tension du module de commande;V;2;0;20;10",
			"43;Charge absolue;%;2;0;100;10",
			"44;Rapport d'équivalence commandé;lambda;2;0;2;4",
			"45;Position relative du papillon;%;1;0;100;10",
			"46;Température ambiante;°C;1;-40;215;5",
			"47;Position absolue du papillon B;%;1;0;100;10",
			"48;Position absolue du papillon C;%;1;0;100;10",
			"49;Position de la pédale d'accélérateur D;%;1;0;100;10",
			"4A;Position de la pédale d'accélérateur E;%;1;0;100;10",
			"4B;Position de la pédale d'accélérateur F;%;1;0;100;10",
			"4C;Commande de l'actionneur du papillon;%;1;0;100;10",
			"4D;Temps de fonctionnement avec le témoin MIL allumé;min;2;0;65535;5"
		};

		private static string[] ColonnePID(int colonne)
		{
			string[] valeurs = new string[tablePID.Length];
			for (int i = 0; i < tablePID.Length; i++)
				valeurs[i] = tablePID[i].Split(';')[colonne];
			return valeurs;
		}

		private static double Nombre(string texte)
		{
			return double.Parse(texte, CultureInfo.InvariantCulture);
		}

		///<summary>
		/// Colonnes de la table des PID, sous les noms du moniteur : code, libellé, unité, nombre
		/// d'octets, minimum, maximum et divisions de la jauge
		///</summary>
		public static string[] name_PID_ = ColonnePID(0);
		public static string[] desciption_PID_ = ColonnePID(1);
		public static string[] unit_PID = ColonnePID(2);
		public static int[] nombre_data = Array.ConvertAll(ColonnePID(3), int.Parse);
		public static double[] tel_mode = Array.ConvertAll(ColonnePID(4), Nombre);
		public static double[] tel_PID = Array.ConvertAll(ColonnePID(5), Nombre);
		public static int[] telregister = Array.ConvertAll(ColonnePID(6), int.Parse);

		///<summary>
		/// Les mêmes colonnes sous les noms du freeze frame
		///</summary>
		public static string[] ListeECU { get { return name_PID_; } set { name_PID_ = value; } }
		public static string[] ListeLib { get { return desciption_PID_; } set { desciption_PID_ = value; } }
		public static string[] ListeUnit { get { return unit_PID; } set { unit_PID = value; } }
		public static int[] ListeNbr_Octet { get { return nombre_data; } set { nombre_data = value; } }

		///<summary>
		/// Lit une ligne de réponse de l'interface série (au plus TimeOut ms), sans invite ni retour
		/// chariot, avec son temps en ms depuis l'ouverture du port ; texte vide si rien n'arrive
		///</summary>
		public static TimedLine Communicate_Precommand_ELM()
		{
			TimedLine[] lignes;
			uint nombre = 1;
			Adapter.ReadResponseLines(out lignes, ref nombre, TimeOut, false);
			return lignes[0];
		}

		public static ResponseLine RecevoirDonnees()
		{
			return Communicate_Precommand_ELM();
		}

		///<summary>
		/// Ouvre le canal J2534 des pages de mesure (s'il ne l'est pas déjà) et vide ses tampons
		///</summary>
		public static void OBD_initj2534()
		{
			J2534_OuvrirCanal();
			J2534_ViderTampons();
		}

		public static void Open_device_godiag_api()
		{
			OBD_initj2534();
		}

		///<summary>
		/// Vide le tampon de réception du canal J2534
		///</summary>
		public static void clear_buffer_api()
		{
			uint retour = WrapperGodiagJ2534.ClearRxBuffer(ulChannelID);
			Log("J2534 ClearRxBuffer : " + ((WrapperGodiagJ2534.ErrorCode)retour).ToString(), false);
		}

		///<summary>
		/// Sans requête : rien n'est envoyé, les messages déjà reçus par le canal J2534 sont lus et
		/// notés au journal
		///</summary>
		public static void OBD_sendj2534_msg_and_print()
		{
			WrapperGodiagJ2534.PASSTHRU_MSG[] messages;
			uint nombre = 7;
			uint retour = WrapperGodiagJ2534.ReadMessages(ulChannelID, out messages, ref nombre, 0);
			Log("J2534 messages en attente : " + nombre.ToString() + " (" + ((WrapperGodiagJ2534.ErrorCode)retour).ToString() + ")", true);
			for (uint i = 0; i < nombre; i++)
				Log("J2534 message : " + J2534_Texte(messages[i].Data.Take((int)messages[i].DataSize)), true);
		}

		///<summary>
		/// Envoie au calculateur par le canal J2534 une requête OBD écrite en hexadécimal ("010C",
		/// "01 0C") et la note au journal
		///</summary>
		public static void OBD_sendj2534_msg_and_print(string requete)
		{
			J2534_EnvoyerRequete(requete);
			Log("J2534 envoi " + requete, true);
		}

		public static void send_request_api(string requete)
		{
			OBD_sendj2534_msg_and_print(requete);
		}

		///<summary>
		/// Attend la réponse du calculateur sur le canal J2534 et la rend en texte sans en-tête,
		/// "41 0C 1A F8" ; texte vide si rien n'arrive
		///</summary>
		public static TimedLine communicate_precommand_api()
		{
			TimedLine reponse = J2534_LireReponse();
			Log("J2534 réponse : " + reponse.Text, true);
			return reponse;
		}

		public static ResponseLine OBD_receivej2534_msg_and_print()
		{
			return communicate_precommand_api();
		}
	}
}
