using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using ObdDiagScanWpf.diagport.cmglob;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Noms sous lesquels les pages des défauts (Page_DTC, Page_DTC_unconfirmed, DTC_permanent)
	/// lisent les données partagées, et leurs échanges avec l'appareil J2534.
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Interface sélectionnée (InterfaceSelectionnee)
		///</summary>
		public static Interface global_interface { get { return InterfaceSelectionnee; } set { InterfaceSelectionnee = value; } }
		public static Interface selected_interface { get { return InterfaceSelectionnee; } set { InterfaceSelectionnee = value; } }
		public static Interface InterfaceUtilise { get { return InterfaceSelectionnee; } set { InterfaceSelectionnee = value; } }

		///<summary>
		/// Numéro du protocole détecté (DetectedProtocol)
		///</summary>
		public static int global_protocol { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int protocol_number { get { return DetectedProtocol; } set { DetectedProtocol = value; } }
		public static int InterfaceProtocole { get { return DetectedProtocol; } set { DetectedProtocol = value; } }

		///<summary>
		/// Interface ouverte (Adapter)
		///</summary>
		public static SerialPortClient global_serialport { get { return Adapter; } }
		public static SerialPortClient obd_port { get { return Adapter; } }
		public static SerialPortClient PtrCommunicationPC { get { return Adapter; } }

		///<summary>
		/// Connexion à la base (Sql_con, ouverte par Page_Accueil_Constructeurs)
		///</summary>
		public static SQLiteConnection sqliteconnection { get { return Sql_con; } }
		public static SQLiteConnection Maconnection { get { return Sql_con; } }
		public static SQLiteConnection MySqlConnectionRecherche { get { return Sql_con; } }

		///<summary>
		/// Requête et lecteur en cours des pages des défauts
		///</summary>
		public static SQLiteCommand olecmd;
		public static SQLiteCommand command { get { return olecmd; } set { olecmd = value; } }
		public static SQLiteCommand MySqlCommandRecherche { get { return olecmd; } set { olecmd = value; } }
		public static SQLiteDataReader olereader;
		public static SQLiteDataReader reader { get { return olereader; } set { olereader = value; } }
		public static SQLiteDataReader MySqlReaderRecherche { get { return olereader; } set { olereader = value; } }

		///<summary>
		/// Rapport de diagnostic (Rapport)
		///</summary>
		public static RapportDiagnostic Global_Report { get { return Rapport; } }
		public static RapportDiagnostic le_rapport { get { return Rapport; } }

		///<summary>
		/// Constructeur du véhicule (constructeur)
		///</summary>
		public static Constructeur Property_DTC { get { return constructeur; } }
		public static Constructeur selected_manufacturer { get { return constructeur; } }
		public static Constructeur MarqueVehicule { get { return constructeur; } }

		///<summary>
		/// Nom du constructeur (vide : aucun constructeur choisi) et table de ses codes défauts,
		/// nommée par le nom du constructeur
		///</summary>
		public partial class Constructeur
		{
			public string Constructeur_ref { get { return Var_Constr_name; } }
			public string id { get { return Var_Constr_name; } }
			public string NomConstructeur { get { return Var_Constr_name; } }
			public string Name_bdd { get { return Var_Constr_name; } }
			public string name { get { return Var_Constr_name; } }
			public string NomDeTable { get { return Var_Constr_name; } }
		}

		///<summary>
		/// Table des codes défauts génériques de DTC_permanent (celle de l'autre version de la page)
		///</summary>
		public static string TableStandard = "dtc";

		///<summary>
		/// Attente de la réponse du boîtier USB-CAN, en ms (comme les lectures série des pages)
		///</summary>
		public static uint CAN_timeout = 1000;
		public static uint I_max_tgw { get { return CAN_timeout; } set { CAN_timeout = value; } }
		public static uint from_dec { get { return CAN_timeout; } set { CAN_timeout = value; } }

		///<summary>
		/// Images du voyant MIL et de l'état de lecture de Page_DTC
		///</summary>
		public static string Picture_MIL_On = "pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Picture_MIL_On.png";
		public static string Picture_MIL_Off = "pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Picture_MIL_Off.png";
		public static string Picture_VIN_On = "pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Picture_VIN_On.png";
		public static string Picture_VIN_Off = "pack://application:,,,/ObdDiagScanWpf;component/Fichier_Image/Picture_VIN_Off.png";

		///<summary>
		/// Autres noms du journal et de la conversion hexadécimale
		///</summary>
		public static void Ajouter_Texte_message2(string texte, bool trame)
		{
			Log(texte, trame);
		}

		public static void AfficheMsgTrace(string texte, bool trame)
		{
			Log(texte, trame);
		}

		public static int Convert_to_int(string hexa)
		{
			return Convert_Hexa_Decimal(hexa);
		}

		public static int HexToInt(string hexa)
		{
			return Convert_Hexa_Decimal(hexa);
		}

		public static int ConvertHexStringToInt(string hexa)
		{
			return Convert_Hexa_Decimal(hexa);
		}

		///<summary>
		/// Lit une réponse de l'interface série (1000 ms au plus)
		///</summary>
		public static TimedLine Read_Data()
		{
			TimedLine ligne;
			Adapter.ReadResponse(out ligne, 1000u, InterfaceSelectionnee);
			return ligne;
		}

		public static ResponseLine ComRead()
		{
			return Read_Data();
		}

		public static TimedLine RecevoirTGWBlock()
		{
			return Read_Data();
		}

		///<summary>
		/// Protocoles 6 et 8 sur l'interface série : en-têtes CAN de la lecture des défauts
		/// (DTC_permanent les rétablit après sa propre lecture) ; la réponse est lue et ignorée
		///</summary>
		public static void ConfigurerHeaderZENTEVEL()
		{
			Adapter.Send("ATPBA1071F101F140");
			Read_Data();
		}

		public static void Parametrage_CAN()
		{
			ConfigurerHeaderZENTEVEL();
		}

		public static void ShowUserMessage()
		{
			ConfigurerHeaderZENTEVEL();
		}

		#region J2534

		///<summary>
		/// Requêtes en 29 bits (protocoles 7 et 9), sinon en 11 bits
		///</summary>
		private static bool J2534_Id29Bits { get { return DetectedProtocol == 7 || DetectedProtocol == 9; } }

		///<summary>
		/// Canal des pages de diagnostic ouvert (celui de la recherche est fermé à sa fin)
		///</summary>
		private static bool canalJ2534Ouvert;

		///<summary>
		/// Ouvre un canal CAN sur l'appareil ulDeviceId, au débit et au format du protocole détecté
		/// (8 et 9 : 250 kbit/s, sinon 500), avec un filtre qui ne laisse passer que les réponses OBD
		///</summary>
		public static void J2534_OuvrirCanal()
		{
			if (canalJ2534Ouvert)
			{
				return;
			}
			bool id29 = J2534_Id29Bits;
			uint debit = (DetectedProtocol == 8 || DetectedProtocol == 9) ? 250000u : 500000u;
			uint ret = WrapperGodiagJ2534.ConnectChannel(ulDeviceId, (uint)WrapperGodiagJ2534.ProtocolID.CAN, id29 ? (uint)PassthroughTxMsgFlags.CAN_29BIT_ID : 0u, debit, out ulChannelID);
			if (ret != (uint)WrapperGodiagJ2534.ErrorCode.STATUS_NOERROR)
			{
				Log("J2534 : ouverture du canal impossible : " + (WrapperGodiagJ2534.ErrorCode)ret, false);
				return;
			}
			canalJ2534Ouvert = true;
			// 7E8 à 7EF en 11 bits, 18DAF1xx en 29 bits
			WrapperGodiagJ2534.PASSTHRU_MSG masque = J2534_Trame(id29 ? 0xFFFFFF00u : 0xFFFFFFF8u, new byte[0], id29);
			WrapperGodiagJ2534.PASSTHRU_MSG motif = J2534_Trame(id29 ? 0x18DAF100u : 0x7E8u, new byte[0], id29);
			ret = WrapperGodiagJ2534.StartMessageFilter(ulChannelID, (uint)WrapperGodiagJ2534.Filter.PASS_FILTER, masque, motif, new WrapperGodiagJ2534.PASSTHRU_MSG(4128), out ulFilterId);
			if (ret != (uint)WrapperGodiagJ2534.ErrorCode.STATUS_NOERROR)
			{
				Log("J2534 : filtre des réponses refusé : " + (WrapperGodiagJ2534.ErrorCode)ret, false);
			}
		}

		///<summary>
		/// Retire les filtres du canal et le ferme
		///</summary>
		public static void J2534_FermerCanal()
		{
			canalJ2534Ouvert = false;
			WrapperGodiagJ2534.ClearMessageFilters(ulChannelID);
			uint ret = WrapperGodiagJ2534.Disconnect(ulChannelID);
			if (ret != (uint)WrapperGodiagJ2534.ErrorCode.STATUS_NOERROR)
			{
				Log("J2534 : fermeture du canal : " + (WrapperGodiagJ2534.ErrorCode)ret, false);
			}
		}

		///<summary>
		/// Vide les tampons d'émission et de réception du canal
		///</summary>
		public static void J2534_ViderTampons()
		{
			WrapperGodiagJ2534.ClearTxBuffer(ulChannelID);
			WrapperGodiagJ2534.ClearRxBuffer(ulChannelID);
		}

		///<summary>
		/// Envoie une requête OBD écrite en hexadécimal ("01 01", "03\r") en trame unique ISO 15765
		/// vers 7DF (18DB33F1 en 29 bits) ; un texte qui n'en est pas une est noté au journal et non envoyé
		///</summary>
		public static void J2534_EnvoyerRequete(string requete)
		{
			byte[] donnees = TrameUniqueISO15765(requete);
			if (donnees == null)
			{
				Log("J2534 : texte non envoyé, ce n'est pas une requête OBD : " + requete, false);
				return;
			}
			// Une réponse restée en attente ne doit pas passer pour celle de cette requête
			WrapperGodiagJ2534.ClearRxBuffer(ulChannelID);
			J2534_Emettre(J2534_Id29Bits ? 0x18DB33F1u : 0x7DFu, donnees);
		}

		///<summary>
		/// Attend la réponse OBD (1000 ms au plus) et la rend en texte sans en-tête ni octet de
		/// longueur, "41 01 83 07 65 00" ; une réponse en plusieurs trames est réassemblée ; "" si rien
		///</summary>
		public static TimedLine J2534_LireReponse()
		{
			List<byte> octets = null;
			int attendus = 0;
			Stopwatch chrono = Stopwatch.StartNew();
			do
			{
				uint nombre = 8;
				WrapperGodiagJ2534.PASSTHRU_MSG[] trames;
				if (WrapperGodiagJ2534.ReadMessages(ulChannelID, out trames, ref nombre, 100) != (uint)WrapperGodiagJ2534.ErrorCode.STATUS_NOERROR && trames.Length == 0)
				{
					// Canal fermé ou appareil absent : la lecture rend la main tout de suite
					System.Threading.Thread.Sleep(10);
				}
				foreach (WrapperGodiagJ2534.PASSTHRU_MSG t in trames)
				{
					// Trames émises par l'appareil lui-même et débuts de message : pas une réponse
					if ((t.RxStatus & (uint)(RxStatusFlags.TX_INDICATION | RxStatusFlags.START_OF_MESSAGE)) != 0 || t.DataSize < 5)
					{
						continue;
					}
					// Octets 0 à 3 : identifiant ; octet 4 : PCI ISO 15765
					int pci = t.Data[4] >> 4;
					int taille = (int)t.DataSize - 5;
					if (pci == 0 && octets == null)
					{
						return new TimedLine(J2534_Texte(t.Data.Skip(5).Take(Math.Min(t.Data[4] & 0x0F, taille))), (uint)chrono.ElapsedMilliseconds);
					}
					if (pci == 1 && octets == null && taille >= 1)
					{
						// Première trame : longueur sur 12 bits, puis contrôle de flux vers l'émetteur
						attendus = ((t.Data[4] & 0x0F) << 8) | t.Data[5];
						octets = t.Data.Skip(6).Take(taille - 1).ToList();
						uint source = ((uint)t.Data[0] << 24) | ((uint)t.Data[1] << 16) | ((uint)t.Data[2] << 8) | t.Data[3];
						uint idFlux = source > 0x7FF ? (source & 0xFFFF0000) | ((source & 0xFF) << 8) | ((source >> 8) & 0xFF) : source - 8;
						J2534_Emettre(idFlux, new byte[] { 0x30, 0, 0, 0, 0, 0, 0, 0 });
					}
					else if (pci == 2 && octets != null)
					{
						octets.AddRange(t.Data.Skip(5).Take(taille));
						if (octets.Count >= attendus)
						{
							return new TimedLine(J2534_Texte(octets.Take(attendus)), (uint)chrono.ElapsedMilliseconds);
						}
					}
				}
			}
			while (chrono.ElapsedMilliseconds < 1000);
			return new TimedLine(octets == null ? string.Empty : J2534_Texte(octets), (uint)chrono.ElapsedMilliseconds);
		}

		private static string J2534_Texte(IEnumerable<byte> octets)
		{
			return string.Join(" ", octets.Select(o => o.ToString("X2")));
		}

		///<summary>
		/// Trame CAN brute : identifiant sur les 4 premiers octets, poids fort en tête, puis les données
		///</summary>
		private static WrapperGodiagJ2534.PASSTHRU_MSG J2534_Trame(uint id, byte[] donnees, bool id29)
		{
			WrapperGodiagJ2534.PASSTHRU_MSG trame = new WrapperGodiagJ2534.PASSTHRU_MSG(4128);
			trame.ProtocolID = (uint)WrapperGodiagJ2534.ProtocolID.CAN;
			trame.TxFlags = id29 ? (uint)PassthroughTxMsgFlags.CAN_29BIT_ID : (uint)PassthroughTxMsgFlags.NONE;
			trame.Data[0] = (byte)(id >> 24);
			trame.Data[1] = (byte)(id >> 16);
			trame.Data[2] = (byte)(id >> 8);
			trame.Data[3] = (byte)id;
			donnees.CopyTo(trame.Data, 4);
			trame.DataSize = (uint)(4 + donnees.Length);
			return trame;
		}

		private static void J2534_Emettre(uint id, byte[] donnees)
		{
			WrapperGodiagJ2534.PASSTHRU_MSG[] trames = { J2534_Trame(id, donnees, id > 0x7FF) };
			uint nombre = 1;
			uint ret = WrapperGodiagJ2534.WriteMessages(ulChannelID, trames, ref nombre, 500);
			if (ret != (uint)WrapperGodiagJ2534.ErrorCode.STATUS_NOERROR)
			{
				Log("J2534 : émission impossible vers " + id.ToString("X") + " : " + (WrapperGodiagJ2534.ErrorCode)ret, false);
			}
		}

		///<summary>
		/// Autres noms des mêmes opérations J2534 (un jeu par page)
		///</summary>
		public static void initializeJ2534() { J2534_OuvrirCanal(); }
		public static void Open_Device_J2534() { J2534_OuvrirCanal(); }
		public static void J2534_CANbcc_Init() { J2534_OuvrirCanal(); }
		public static void disconnectJ2534() { J2534_FermerCanal(); }
		public static void Close_Device_J2534() { J2534_FermerCanal(); }
		public static void J2534_CANbcc_DeInit() { J2534_FermerCanal(); }
		public static void stopcomJ2534() { J2534_ViderTampons(); }
		public static void Reset_J2534() { J2534_ViderTampons(); }
		public static void J2534_CANbcc_StopChip() { J2534_ViderTampons(); }
		public static void transmitJ2534(string requete) { J2534_EnvoyerRequete(requete); }
		public static void ComWrite_J2534(string requete) { J2534_EnvoyerRequete(requete); }
		public static void J2534_ELM_SendMessages(string requete) { J2534_EnvoyerRequete(requete); }
		public static TimedLine rxJ2534() { return J2534_LireReponse(); }
		public static ResponseLine ComRead_J2534() { return J2534_LireReponse(); }
		public static TimedLine J2534_ELM_LireMessages() { return J2534_LireReponse(); }

		#endregion
	}
}
