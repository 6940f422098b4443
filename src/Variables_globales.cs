using System;
using System.IO;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Variables globales du programme. Chaque donnée n'a qu'un seul stockage : les autres noms
	/// sous lesquels les pages la lisent sont des propriétés qui lisent et écrivent ce stockage.
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Interface PC choisie par l'utilisateur
		///</summary>
		public enum Interface
		{
			Inconnue,
			ELM_undefined,
			ELM_Usb_8bits,
			ELM_Bluetooth_8bits,
			STN_Usb_16_bits,
			STN_Bluetooth_16bits,
			GALRAZO_Usb,
			GALRAZO_Bluetooth,
			USBCAN_2A,
			GODIAG_J2534
		}

		///<summary>
		/// Interface sélectionnée (écrite par les pages de choix de l'interface)
		///</summary>
		public static Interface InterfaceSelectionnee = Interface.Inconnue;

		///<summary>
		/// Interface ouverte (port série de l'adaptateur), la même sous tous ses noms
		///</summary>
		public static SerialPortClient Adapter = new SerialPortClient();

		///<summary>
		/// Demander avant de quitter ; remis à false par le code avant un arrêt voulu
		///</summary>
		public static bool DemanderAvantDeQuitter = true;

		///<summary>
		/// Fichier journal du programme (effacé au démarrage par MainWindow)
		///</summary>
		public static string AppStartLogPath = Path.Combine(Path.GetTempPath(), "OBD_diag.log");

		private static readonly object verrouJournal = new object();

		///<summary>
		/// Ajoute une ligne au fichier journal ; trame = ligne échangée avec l'interface
		///</summary>
		public static void Log(string texte, bool trame)
		{
			lock (verrouJournal)
			{
				try
				{
					File.AppendAllText(AppStartLogPath, texte + Environment.NewLine);
				}
				catch
				{
				}
			}
		}

		public static void AjouterLog(string texte, bool trame)
		{
			Log(texte, trame);
		}

		///<summary>
		/// Texte hexadécimal (un ou deux chiffres) vers entier
		///</summary>
		public static int Convert_Hexa_Decimal(string hexa)
		{
			return Convert.ToInt32(hexa.Trim(), 16);
		}

		///<summary>
		/// Longueur impaire : réponse avec un en-tête CAN 11 bits de 3 caractères
		///</summary>
		public static bool EnteteTroisCaracteres(int longueur)
		{
			return longueur % 2 == 1;
		}
	}
}
