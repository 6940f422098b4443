// Wrapper du programme pour la DLL du boîtier USB-CAN (USBCAN-2A, ControlCAN.dll, API VCI_*).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObdDiagScanWpf
{
	///<summary>
	/// Boîtier USB-CAN : ouverture, réglage du canal, requêtes OBD-II (ISO 15765) et lecture des réponses.
	/// Chaque page nomme à sa façon le même boîtier et les mêmes opérations : ces autres noms
	/// renvoient au champ ou à la méthode de référence.
	///</summary>
	public static class CanAdapter
	{
		#region DLL du boîtier

		[StructLayout(LayoutKind.Sequential)]
		private struct VCI_INIT_CONFIG
		{
			public uint AccCode;
			public uint AccMask;
			public uint Reserved;
			public byte Filter;
			public byte Timing0;
			public byte Timing1;
			public byte Mode;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct VCI_CAN_OBJ
		{
			public uint ID;
			public uint TimeStamp;
			public byte TimeFlag;
			public byte SendType;
			public byte RemoteFlag;
			public byte ExternFlag;
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Data;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public byte[] Reserved;
		}

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_CloseDevice(uint DeviceType, uint DeviceInd);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_InitCAN(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_INIT_CONFIG pInitConfig);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_ResetCAN(uint DeviceType, uint DeviceInd, uint CANInd);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_Transmit(uint DeviceType, uint DeviceInd, uint CANInd, [In] VCI_CAN_OBJ[] pSend, uint Len);

		[DllImport("ControlCAN.dll")]
		private static extern uint VCI_Receive(uint DeviceType, uint DeviceInd, uint CANInd, [Out] VCI_CAN_OBJ[] pReceive, uint Len, int WaitTime);

		#endregion

		#region Champs de référence

		///<summary>
		/// Type du boîtier dans la numérotation VCI (4 = USBCAN-2A)
		///</summary>
		public static uint typePeripherique = 4;

		///<summary>
		/// Numéro du boîtier quand plusieurs sont branchés (0 = le premier)
		///</summary>
		public static uint indexPeripherique = 0;

		///<summary>
		/// Canal CAN du boîtier relié à la prise OBD (0 = CAN1), en émission comme en réception
		///</summary>
		public static uint canal = 0;

		///<summary>
		/// Identifiant des requêtes OBD : 7DF en 11 bits, 18DB33F1 en 29 bits (choisi par Configurer)
		///</summary>
		private static uint idRequete = 0x7DF;

		#endregion

		#region Autres noms des champs

		public static uint CANUSB_Access { get { return typePeripherique; } set { typePeripherique = value; } }
		public static uint CANDevice { get { return typePeripherique; } set { typePeripherique = value; } }
		public static uint DeviceType { get { return typePeripherique; } set { typePeripherique = value; } }
		public static uint DevType { get { return typePeripherique; } set { typePeripherique = value; } }

		public static uint CanalUSB { get { return indexPeripherique; } set { indexPeripherique = value; } }
		public static uint DeviceIndex { get { return indexPeripherique; } set { indexPeripherique = value; } }
		public static uint DevIndex { get { return indexPeripherique; } set { indexPeripherique = value; } }

		public static uint CanalUSBInstance { get { return canal; } set { canal = value; } }
		public static uint CANChannel { get { return canal; } set { canal = value; } }
		public static uint ChannelIndex { get { return canal; } set { canal = value; } }
		public static uint CANIndex { get { return canal; } set { canal = value; } }
		public static uint SendChannel { get { return canal; } set { canal = value; } }
		public static uint ReceiveChannel { get { return canal; } set { canal = value; } }

		#endregion

		///<summary>
		/// Trame CAN reçue : identifiant, longueur et les 8 octets de données
		///</summary>
		public struct CanFrame
		{
			public uint Identifiant;
			public byte Longueur;
			public byte[] Donnees;

			public uint Id { get { return Identifiant; } set { Identifiant = value; } }
			public byte Length { get { return Longueur; } set { Longueur = value; } }
			public byte DataLen { get { return Longueur; } set { Longueur = value; } }
			public byte[] Data { get { return Donnees; } set { Donnees = value; } }
		}

		#region Méthodes de référence

		///<summary>
		/// Ouvre le boîtier, puis initialise et démarre le canal au débit donné (500 ou 250 kbit/s),
		/// sans filtre ; false si le boîtier ou sa DLL manque
		///</summary>
		public static bool Ouvrir(int kbps)
		{
			try
			{
				// Le boîtier peut être resté ouvert par un passage précédent sur la page
				VCI_CloseDevice(typePeripherique, indexPeripherique);
				if (VCI_OpenDevice(typePeripherique, indexPeripherique, 0) != 1)
				{
					Variables_globales.Log("USB-CAN : ouverture du boîtier impossible", false);
					return false;
				}
				return Demarrer(kbps, 0, 0xFFFFFFFF);
			}
			catch (Exception ex)
			{
				Variables_globales.Log("USB-CAN : DLL du boîtier indisponible : " + ex.Message, false);
				return false;
			}
		}

		///<summary>
		/// Réinitialise et redémarre le canal au débit donné avec le filtre d'acceptation (code, masque)
		///</summary>
		public static void Configurer(int kbps, uint code, uint masque)
		{
			Demarrer(kbps, code, masque);
		}

		///<summary>
		/// Envoie une requête OBD écrite en hexadécimal ("01 0C", "03\r") en trame unique ISO 15765 ;
		/// un texte qui n'en est pas une (commande d'adaptateur, texte caché) est noté au journal et non envoyé
		///</summary>
		public static void Envoyer(uint type, uint index, uint numeroCanal, string requete)
		{
			byte[] donnees = Variables_globales.TrameUniqueISO15765(requete);
			if (donnees == null)
			{
				Variables_globales.Log("USB-CAN : texte non envoyé, ce n'est pas une requête OBD : " + requete, false);
				return;
			}
			// Les réponses restées en attente ne doivent pas passer pour celle de cette requête
			while (Recevoir(type, index, numeroCanal).Length > 0)
			{
			}
			Emettre(type, index, numeroCanal, idRequete, donnees);
		}

		///<summary>
		/// Attend la réponse OBD (au plus attente ms) et la rend en texte sans en-tête ni octet de
		/// longueur, "41 0C 1A F8" ; une réponse en plusieurs trames est réassemblée ; "" si rien
		///</summary>
		public static void LireReponse(uint type, uint index, uint numeroCanal, out string reponse, uint attente)
		{
			List<byte> octets = null;
			int attendus = 0;
			uint source = 0;
			Stopwatch chrono = Stopwatch.StartNew();
			do
			{
				VCI_CAN_OBJ[] trames = Recevoir(type, index, numeroCanal);
				foreach (VCI_CAN_OBJ t in trames)
				{
					int pci = t.DataLen > 0 ? t.Data[0] >> 4 : -1;
					if (pci == 0 && octets == null)
					{
						// Trame unique : l'octet 0 donne la longueur
						reponse = string.Join(" ", t.Data.Skip(1).Take(Math.Min(t.Data[0] & 0x0F, t.DataLen - 1)).Select(o => o.ToString("X2")));
						return;
					}
					if (pci == 1 && octets == null && t.DataLen == 8)
					{
						// Première trame : longueur sur 12 bits, puis contrôle de flux vers l'émetteur
						attendus = ((t.Data[0] & 0x0F) << 8) | t.Data[1];
						octets = t.Data.Skip(2).ToList();
						source = t.ID;
						uint idFlux = t.ExternFlag == 1 ? (t.ID & 0xFFFF0000) | ((t.ID & 0xFF) << 8) | ((t.ID >> 8) & 0xFF) : t.ID - 8;
						Emettre(type, index, numeroCanal, idFlux, new byte[] { 0x30, 0, 0, 0, 0, 0, 0, 0 });
					}
					else if (pci == 2 && octets != null && t.ID == source)
					{
						octets.AddRange(t.Data.Skip(1).Take(t.DataLen - 1));
						if (octets.Count >= attendus)
						{
							reponse = string.Join(" ", octets.Take(attendus).Select(o => o.ToString("X2")));
							return;
						}
					}
				}
				if (trames.Length == 0)
				{
					Thread.Sleep(10);
				}
			}
			while (chrono.ElapsedMilliseconds < attente);
			reponse = octets == null ? string.Empty : string.Join(" ", octets.Select(o => o.ToString("X2")));
			if (octets != null)
			{
				Variables_globales.Log("USB-CAN : réponse incomplète : " + reponse, false);
			}
		}

		///<summary>
		/// Attend (au plus attente ms) les trames de réponse OBD et les rend telles quelles ; rend leur nombre
		///</summary>
		public static uint LireTrames(uint type, uint index, uint numeroCanal, out CanFrame[] trames, uint attente)
		{
			VCI_CAN_OBJ[] recues;
			Stopwatch chrono = Stopwatch.StartNew();
			while ((recues = Recevoir(type, index, numeroCanal)).Length == 0 && chrono.ElapsedMilliseconds < attente)
			{
				Thread.Sleep(10);
			}
			trames = recues.Select(t => new CanFrame { Identifiant = t.ID, Longueur = t.DataLen, Donnees = t.Data }).ToArray();
			return (uint)trames.Length;
		}

		///<summary>
		/// Réinitialise le canal (vide ses tampons, efface ses erreurs) et le redémarre
		///</summary>
		public static void Reinitialiser(uint type, uint index, uint numeroCanal)
		{
			if (VCI_ResetCAN(type, index, numeroCanal) != 1 || VCI_StartCAN(type, index, numeroCanal) != 1)
			{
				Variables_globales.Log("USB-CAN : réinitialisation du canal " + numeroCanal + " impossible", false);
			}
		}

		#endregion

		#region Autres noms des méthodes

		public static void CANUSB_Transmit(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void CANbcc_WriteMailbox(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void Transmit(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void USB_CAN_Write_OBD2(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void CAN_SEND(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void Send(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }
		public static void Transfer(uint type, uint index, uint numeroCanal, string requete) { Envoyer(type, index, numeroCanal, requete); }

		public static void CANUSB_Lecture(uint type, uint index, uint numeroCanal, out string reponse, uint attente) { LireReponse(type, index, numeroCanal, out reponse, attente); }
		public static void CANbcc_ReadMailbox(uint type, uint index, uint numeroCanal, out string reponse, uint attente) { LireReponse(type, index, numeroCanal, out reponse, attente); }
		public static void Receive(uint type, uint index, uint numeroCanal, out string reponse, uint attente) { LireReponse(type, index, numeroCanal, out reponse, attente); }
		public static void USB_CAN_Read_OBD2(uint type, uint index, uint numeroCanal, out string reponse, uint attente) { LireReponse(type, index, numeroCanal, out reponse, attente); }
		public static void CAN_Receiv(uint type, uint index, uint numeroCanal, out string reponse, uint attente) { LireReponse(type, index, numeroCanal, out reponse, attente); }

		public static uint Receive(uint type, uint index, uint numeroCanal, out CanFrame[] trames, uint attente) { return LireTrames(type, index, numeroCanal, out trames, attente); }
		public static uint Transfer(uint type, uint index, uint numeroCanal, out CanFrame[] trames, uint attente) { return LireTrames(type, index, numeroCanal, out trames, attente); }

		public static void CANUSB_StopCAN_Channel(uint type, uint index, uint numeroCanal) { Reinitialiser(type, index, numeroCanal); }
		public static void CANbcc_ResetChip(uint type, uint index, uint numeroCanal) { Reinitialiser(type, index, numeroCanal); }
		public static void ResetChannel(uint type, uint index, uint numeroCanal) { Reinitialiser(type, index, numeroCanal); }
		public static void OBD_init(uint type, uint index, uint numeroCanal) { Reinitialiser(type, index, numeroCanal); }
		public static void OpenDeviceCAN(uint type, uint index, uint numeroCanal) { Reinitialiser(type, index, numeroCanal); }

		#endregion

		#region Outils internes

		///<summary>
		/// Réinitialise le canal puis l'initialise et le démarre (filtre simple sur code et masque).
		/// Un code d'acceptation qui a des bits sous le bit 21 vise un identifiant 29 bits : les
		/// requêtes partent alors en 18DB33F1, sinon en 7DF
		///</summary>
		private static bool Demarrer(int kbps, uint code, uint masque)
		{
			VCI_INIT_CONFIG config = new VCI_INIT_CONFIG { AccCode = code, AccMask = masque, Filter = 1, Mode = 0 };
			switch (kbps)
			{
				case 500:
					config.Timing0 = 0x00;
					config.Timing1 = 0x1C;
					break;
				case 250:
					config.Timing0 = 0x01;
					config.Timing1 = 0x1C;
					break;
				default:
					Variables_globales.Log("USB-CAN : débit non prévu pour l'OBD-II : " + kbps, false);
					return false;
			}
			idRequete = (code & 0x001FFFFF) != 0 ? 0x18DB33F1u : 0x7DFu;
			VCI_ResetCAN(typePeripherique, indexPeripherique, canal);
			if (VCI_InitCAN(typePeripherique, indexPeripherique, canal, ref config) != 1 || VCI_StartCAN(typePeripherique, indexPeripherique, canal) != 1)
			{
				Variables_globales.Log("USB-CAN : démarrage du canal " + canal + " à " + kbps + " kbit/s impossible", false);
				return false;
			}
			return true;
		}

		///<summary>
		/// Émet une trame de 8 octets (29 bits si l'identifiant dépasse 7FF)
		///</summary>
		private static void Emettre(uint type, uint index, uint numeroCanal, uint id, byte[] donnees)
		{
			VCI_CAN_OBJ[] trame = { new VCI_CAN_OBJ { ID = id, ExternFlag = (byte)(id > 0x7FF ? 1 : 0), DataLen = 8, Data = donnees, Reserved = new byte[3] } };
			if (VCI_Transmit(type, index, numeroCanal, trame, 1) != 1)
			{
				Variables_globales.Log("USB-CAN : émission impossible vers " + id.ToString("X"), false);
			}
		}

		///<summary>
		/// Trames déjà reçues par le canal, sans attendre ; ne garde que les réponses OBD (7E8 à 7EF, 18DAF1xx)
		///</summary>
		private static VCI_CAN_OBJ[] Recevoir(uint type, uint index, uint numeroCanal)
		{
			VCI_CAN_OBJ[] tampon = new VCI_CAN_OBJ[100];
			uint nombre = VCI_Receive(type, index, numeroCanal, tampon, (uint)tampon.Length, 0);
			// 0xFFFFFFFF signale une erreur du boîtier
			if (nombre > tampon.Length)
			{
				nombre = 0;
			}
			return tampon.Take((int)nombre).Where(t => t.ExternFlag == 1 ? (t.ID & 0x1FFFFF00) == 0x18DAF100 : (t.ID & 0x7F8) == 0x7E8).ToArray();
		}

		#endregion
	}
}
