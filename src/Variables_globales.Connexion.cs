using System;
using System.Collections.Generic;
using System.Linq;
using ObdDiagScanWpf.diagport.cmglob;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Données et fonctions de la connexion au calculateur (ConnectEtape1 et ses pages de résultat).
	/// Chaque donnée n'a qu'un stockage ; les autres noms que les fichiers de la connexion lui
	/// donnent sont des propriétés qui lisent et écrivent ce stockage.
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Protocoles OBD dans la numérotation ELM327 : le numéro est envoyé à l'interface et comparé
		/// au protocole qu'elle détecte ; le nom est enregistré tel quel (SaveProtocol)
		///</summary>
		public enum ProtocolType
		{
			automatique = 0,
			SAEJ1850_PWM = 1,
			SAEJ1850_VPW = 2,
			ISO9141 = 3,
			ISO14230_slow = 4,
			ISO14230_fast = 5,
			CAN_11bit_500 = 6,
			CAN_29bit_500 = 7,
			CAN_11bit_250 = 8,
			CAN_29bit_250 = 9,
			SAEJ1939 = 10
		}

		///<summary>
		/// Réglages de la connexion choisis dans ConnectManuel : mode de temporisation (Header, 0 à 2)
		/// et attente CAN en pas de 4 ms (Address, 0 à 255)
		///</summary>
		public class ConnectionSettings
		{
			public int Header;
			public byte Address;
		}

		///<summary>
		/// Description de l'interface : sa version est celle du profil (Constructeur_Soft_configuration.Var_Constr_reg)
		///</summary>
		public class DescriptionInterface
		{
			public string Version { get { return Constructeur_Soft_configuration.Var_Constr_reg; } set { Constructeur_Soft_configuration.Var_Constr_reg = value; } }
		}

		///<summary>
		/// Résultat de chaque étape de la recherche (1 à 11)
		///</summary>
		public class ResultatsRecherche
		{
			public string ProtocoleCarr1, ProtocoleCarr2, ProtocoleCarr3, ProtocoleCarr4, ProtocoleCarr5, ProtocoleCarr6, ProtocoleCarr7, ProtocoleCarr8, ProtocoleCarr9, ProtocoleCarr10, ProtocoleCarr11;
		}

		public static DescriptionInterface AdapterInfo = new DescriptionInterface();
		public static ResultatsRecherche divObjPub = new ResultatsRecherche();

		///<summary>
		/// ECU choisi à la main dans ConnectSelectEcu : ConnectEtape1 saute alors la recherche et
		/// prépare directement cet ECU (EcuRetenu)
		///</summary>
		public static bool manualAddrChoice;

		///<summary>
		/// Protocole et réglages donnés dans ConnectManuel : ConnectEtape1 n'essaie alors que ce protocole
		///</summary>
		public static bool ProtocoleManuel;

		///<summary>
		/// Protocole essayé (ou enregistré, relu par LoadSavedProtocol)
		///</summary>
		public static ProtocolType mon_protocole_choisi = ProtocolType.automatique;

		///<summary>
		/// Réglages envoyés à l'interface à chaque essai : mode 0 ("Normal", premier choix de
		/// ConnectManuel) et attente CAN 32h × 4 ms (200 ms), valeur par défaut de l'ELM327
		///</summary>
		public static ConnectionSettings ReglagesConnexion = new ConnectionSettings { Header = 0, Address = 0x32 };

		///<summary>
		/// Réponse attendue reçue (StoreKeyBlock, InitProtocole) : vrai = réponse valable
		///</summary>
		public static bool connectionValide;
		public static bool VinFound { get { return connectionValide; } set { connectionValide = value; } }
		public static bool premier_reponseOBD { get { return connectionValide; } set { connectionValide = value; } }
		public static bool glo_flag_ECU_ok { get { return connectionValide; } set { connectionValide = value; } }
		public static bool mon_id_trouve { get { return connectionValide; } set { connectionValide = value; } }
		public static bool ErrorFlagRsp1 { get { return connectionValide; } set { connectionValide = value; } }

		///<summary>
		/// Nombre d'ECU qui ont répondu et leurs adresses (liste montrée par ConnectSelectEcu)
		///</summary>
		public static int EcuCount;
		public static int premier_reponseOBD_nb { get { return EcuCount; } set { EcuCount = value; } }
		public static List<string> EcuIdentifiers = new List<string>();
		public static List<string> premier_reponseOBD_mm { get { return EcuIdentifiers; } }
		public static List<string> listeDesAddES { get { return EcuIdentifiers; } }

		///<summary>
		/// Autres noms du protocole détecté (DetectedProtocol)
		///</summary>
		public static int wProtocol { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int glo_protocol { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int mon_protocole { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int canality_mode { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int TypeMoteur { get { return DetectedProtocol; } set { DetectedProtocol = value; } }

		///<summary>
		/// Protocole demandé à l'interface, nom du protocole détecté, adresse de l'ECU qui répond
		///</summary>
		public static int RequestedProtocol;
		public static string DetectedProtocolName;
		public static string canality_protocole { get { return DetectedProtocolName; } set { DetectedProtocolName = value; } }
		public static string ecumasteraddr;

		///<summary>
		/// ECU retenu (EcuIdentifiers[0] ou le choix de ConnectSelectEcu) : "7E8" en CAN 11 bits, un octet sinon
		///</summary>
		public static string EcuRetenu;
		public static string glo_ECU { get { return EcuRetenu; } set { EcuRetenu = value; } }
		public static string Response { get { return EcuRetenu; } set { EcuRetenu = value; } }
		public static string mon_prefixe_from_dongle { get { return EcuRetenu; } set { EcuRetenu = value; } }
		public static string choixDeladdressValue { get { return EcuRetenu; } set { EcuRetenu = value; } }

		///<summary>
		/// Identifiant des requêtes vers l'ECU retenu (J2534) et texte de la requête montrée au journal
		///</summary>
		public static string Request;
		public static string mon_pc_can_req;

		///<summary>
		/// En-tête des requêtes vers l'ECU retenu
		///</summary>
		public static string EnteteRequetes;
		public static string glo_value_msgbox { get { return EnteteRequetes; } set { EnteteRequetes = value; } }

		///<summary>
		/// Plusieurs ECU attendus
		///</summary>
		public static bool MultiEcuMode;

		///<summary>
		/// Autre nom de « demander avant de quitter » (DemanderAvantDeQuitter)
		///</summary>
		public static bool FermerProg { get { return DemanderAvantDeQuitter; } set { DemanderAvantDeQuitter = value; } }

		///<summary>
		/// Autres noms de l'interface ouverte (Adapter)
		///</summary>
		public static SerialPortClient glo_adapter { get { return Adapter; } }
		public static SerialPortClient ELMchip { get { return Adapter; } }

		///<summary>
		/// Attentes de lecture en ms : courte (une ligne) et longue (réponses des ECU à une requête)
		///</summary>
		public static uint ShortTimeout = 1000;
		public static uint glo_timeout { get { return ShortTimeout; } set { ShortTimeout = value; } }
		public static uint LongTimeout = 5000;

		///<summary>
		/// Essais par étape de la recherche qui suit la connexion
		///</summary>
		public static int nbreTentative = 3;

		///<summary>
		/// Étapes 5, 7, 8, 9, 10 et 11 de la recherche réussies (les six voyants de ConnectEtape2)
		///</summary>
		public static bool protocole5Valide, protocole7Valide, protocole8Valide, protocole9Valide, protocole10Valide, protocole11Valide;

		///<summary>
		/// PID de début et de fin des trois blocs de 32 PID ("41 00", "41 20", "41 40") : StoreKeyBlock
		/// lit le début du bloc n en BornesBlocsPID[2n]
		///</summary>
		public static string[] BornesBlocsPID = { "00", "20", "20", "40", "40", "60" };

		public static bool[] ProtocolStates { get { return PID_available; } }

		///<summary>
		/// Autres noms des identifiants J2534 (appareil, canal, filtre)
		///</summary>
		public static ref uint uint32_DeviceId => ref ulDeviceId;
		public static ref uint glo_device_id => ref ulDeviceId;
		public static ref uint uint32_ChannelId => ref ulChannelID;
		public static ref uint glo_channel_id => ref ulChannelID;
		public static ref uint p_mon_Id_channel_can => ref ulChannelID;
		public static ref uint p_mon_Id_channel => ref ulChannelID;
		public static ref uint uint32_MsgId => ref ulFilterId;
		public static ref uint glo_filter_id => ref ulFilterId;
		public static ref uint FilterID => ref ulFilterId;

		///<summary>
		/// Rapport de diagnostic sous les noms des pages de la connexion
		///</summary>
		public static RapportDiagnostic gClassReport { get { return Rapport; } }

		///<summary>
		/// Autres noms de la fonction du journal
		///</summary>
		public static void BULD_TRAME(string texte, bool trame) { Log(texte, trame); }
		public static void Scrive_Form(string texte, bool trame) { Log(texte, trame); }
		public static void perso_rtb(string texte, bool trame) { Log(texte, trame); }
		public static void journalErreur(string texte, bool trame) { Log(texte, trame); }
		public static void ajouter_texte_infos_clipboard(string texte, bool trame) { Log(texte, trame); }
		public static void writeToJournalErreurPart1(string texte) { writeInTrace(texte); }

		///<summary>
		/// Autres noms de la conversion hexadécimal vers entier
		///</summary>
		public static int ConvertStringToInt(string hexa) { return Convert_Hexa_Decimal(hexa); }
		public static int Hex2decimal(string hexa) { return Convert_Hexa_Decimal(hexa); }
		public static int Convert_standard_Bytevalue_ToInt_value(string hexa) { return Convert_Hexa_Decimal(hexa); }

		///<summary>
		/// Règle le boîtier USB-CAN : débit en kbit/s, code et masque d'acceptation
		///</summary>
		public static void configurer_can(int kbps, uint code, uint masque) { CanAdapter.Configurer(kbps, code, masque); }
		public static void init_can(int kbps, uint code, uint masque) { configurer_can(kbps, code, masque); }

		///<summary>
		/// Texte d'une trame J2534 reçue, sans son en-tête, comme une réponse de l'ELM327 :
		/// "41 00 BE 3F A8 13". L'en-tête dépend du protocole du canal : 4 octets d'identifiant plus
		/// l'octet de longueur en CAN brut (5), 4 octets d'identifiant en ISO 15765 (6), 3 octets
		/// d'en-tête en J1850 et sur ligne K (1 à 4)
		///</summary>
		public static string Trame_PASSTHRU_MSG_to_string(WrapperGodiagJ2534.PASSTHRU_MSG trame, int protocole)
		{
			int debut = protocole == 5 ? 5 : protocole == 6 ? 4 : 3;
			int fin = (int)Math.Min(trame.DataSize, (uint)trame.Data.Length);
			if (protocole == 5 && fin > 4)
			{
				fin = Math.Min(fin, debut + (trame.Data[4] & 0x0F));
			}
			return J2534_Texte(trame.Data.Skip(debut).Take(Math.Max(0, fin - debut)));
		}

		public static string Rebuild_Can_Direct_Rsp(WrapperGodiagJ2534.PASSTHRU_MSG trame, int protocole) { return Trame_PASSTHRU_MSG_to_string(trame, protocole); }
		public static string decodecan(WrapperGodiagJ2534.PASSTHRU_MSG trame, int protocole) { return Trame_PASSTHRU_MSG_to_string(trame, protocole); }
		public static string ajouter_trame(WrapperGodiagJ2534.PASSTHRU_MSG trame, int protocole) { return Trame_PASSTHRU_MSG_to_string(trame, protocole); }

		///<summary>
		/// Lit une ligne de réponse de l'interface série (texte vide si rien n'arrive à temps)
		///</summary>
		public static ResponseLine ReadAdapterResponse()
		{
			ResponseLine[] lignes;
			uint nombre = 1;
			Adapter.Receive(out lignes, ref nombre, ShortTimeout, false);
			return lignes[0];
		}

		///<summary>
		/// Protocole J2534 du canal ouvert pour le protocole détecté (DetectedProtocol) : ISO 15765 en CAN,
		/// ISO 14230, ISO 9141, J1850 VPW ou PWM ; 0 si aucun
		///</summary>
		private static int ProtocoleJ2534()
		{
			switch (DetectedProtocol)
			{
				case 6: case 7: case 8: case 9: return 6;
				case 4: case 5: return 4;
				case 3: return 3;
				case 2: return 1;
				case 1: return 2;
				default: return 0;
			}
		}

		///<summary>
		/// Envoie une requête OBD écrite en hexadécimal ("01 00") sur le canal J2534 ouvert, à l'ECU
		/// retenu (EcuRetenu) ; un texte qui n'en est pas une (commande d'adaptateur) est noté au journal
		/// et non envoyé
		///</summary>
		public static void SendCommand(string commande)
		{
			byte[] donnees = OctetsRequete(commande);
			int protocole = ProtocoleJ2534();
			if (donnees == null || protocole == 0)
			{
				Log("J2534 : texte non envoyé, ce n'est pas une requête OBD : " + commande, false);
				return;
			}
			byte[] entete;
			uint options = 0;
			switch (DetectedProtocol)
			{
				case 6: case 8:
					// Requête physique vers l'ECU : identifiant de la réponse moins 8 (7E8 -> 7E0)
					int id = Convert_Hexa_Decimal(EcuRetenu) - 8;
					entete = new byte[] { 0x00, 0x00, (byte)(id >> 8), (byte)id };
					options = 0x40;
					break;
				case 7: case 9:
					entete = new byte[] { 0x18, 0xDA, (byte)Convert_Hexa_Decimal(EcuRetenu), 0xF1 };
					options = 0x140;
					break;
				case 4: case 5:
					entete = new byte[] { (byte)(0xC0 | donnees.Length), 0x33, 0xF1 };
					break;
				case 1:
					entete = new byte[] { 0x61, 0x6A, 0xF1 };
					break;
				default:
					entete = new byte[] { 0x68, 0x6A, 0xF1 };
					break;
			}
			WrapperGodiagJ2534.PASSTHRU_MSG[] message = { new WrapperGodiagJ2534.PASSTHRU_MSG(4128) };
			message[0].ProtocolID = (uint)protocole;
			message[0].TxFlags = options;
			entete.Concat(donnees).ToArray().CopyTo(message[0].Data, 0);
			message[0].DataSize = (uint)(entete.Length + donnees.Length);
			uint nombre = 1;
			uint ret = WrapperGodiagJ2534.WriteMessages(ulChannelID, message, ref nombre, 500);
			if (ret != 0)
			{
				Log("J2534 : envoi impossible : " + ((WrapperGodiagJ2534.ErrorCode)ret).ToString(), false);
			}
		}

		///<summary>
		/// Attend (au plus ShortTimeout ms) la réponse reçue sur le canal J2534 et la rend en texte ; texte
		/// vide si rien
		///</summary>
		public static ResponseLine ReadResponse()
		{
			DateTime fin = DateTime.Now.AddMilliseconds(ShortTimeout);
			do
			{
				WrapperGodiagJ2534.PASSTHRU_MSG[] messages;
				uint nombre = 1;
				WrapperGodiagJ2534.ReadMessages(ulChannelID, out messages, ref nombre, ShortTimeout);
				// Les trames émises par le testeur (bit 8) et les débuts de message (bit 2) ne sont pas des réponses
				if (nombre >= 1 && (messages[0].RxStatus & (uint)(RxStatusFlags.TX_INDICATION | RxStatusFlags.START_OF_MESSAGE)) == 0)
				{
					return new ResponseLine { Text = Trame_PASSTHRU_MSG_to_string(messages[0], ProtocoleJ2534()) };
				}
			}
			while (DateTime.Now < fin);
			return new ResponseLine { Text = string.Empty };
		}

		///<summary>
		/// Entre deux essais d'une étape : vide la réception du canal J2534
		///</summary>
		public static void InitProtocole()
		{
			WrapperGodiagJ2534.ClearRxBuffer(ulChannelID);
		}

		///<summary>
		/// Réponse à la quatrième étape de la recherche : valable quand elle commence par l'adresse
		/// de l'ECU qui répond, suivie de ses octets ; cette adresse est gardée dans ecumasteraddr
		///</summary>
		public static void InitProtocole(string reponse)
		{
			string[] champs = (reponse ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			connectionValide = champs.Length > 1 && champs[0].All(Uri.IsHexDigit);
			if (connectionValide)
			{
				ecumasteraddr = champs[0];
			}
		}

		///<summary>
		/// Fin de la recherche : ferme le canal J2534 qu'elle a utilisé (les pages suivantes ouvrent
		/// le leur) ; le port série et le boîtier USB-CAN restent ouverts pour elles
		///</summary>
		public static void ClosePort()
		{
			if (InterfaceSelectionnee == Interface.GODIAG_J2534)
			{
				J2534_FermerCanal();
			}
		}

		///<summary>
		/// Garde au journal le résultat de la connexion : ECU, protocole et réponse de chaque étape
		///</summary>
		public static void Sauvegarde_ECU_TYPE_protocoleVALABLE_defaut()
		{
			Log("ECU " + EcuRetenu + " (" + ecumasteraddr + "), protocole " + ChoixDuVehicule.NomProtocole + " / " + DetectedProtocolName, false);
			string[] etapes = { divObjPub.ProtocoleCarr1, divObjPub.ProtocoleCarr2, divObjPub.ProtocoleCarr3, divObjPub.ProtocoleCarr4, divObjPub.ProtocoleCarr5, divObjPub.ProtocoleCarr6, divObjPub.ProtocoleCarr7, divObjPub.ProtocoleCarr8, divObjPub.ProtocoleCarr9, divObjPub.ProtocoleCarr10, divObjPub.ProtocoleCarr11 };
			for (int i = 0; i < etapes.Length; i++)
			{
				Log("Étape " + (i + 1) + " : " + etapes[i], false);
			}
		}
	}
}
