using System;

namespace ObdDiagScanWpf
{
	/// <summary>
	/// Données de la mise en place de l'interface : assistant USB (UsbEtape0 à UsbEtape4) et
	/// recherche Bluetooth (BluetoothEtape1).
	/// </summary>
	public static partial class Variables_globales
	{
		///<summary>
		/// Ports série avant puis après le branchement de l'interface USB
		///</summary>
		public static string[] PortNamesBefore;
		public static string[] PortNamesAfter;

		///<summary>
		/// Port de l'interface (USB ou Bluetooth) : le même que comPort
		///</summary>
		public static string Text_port_Arduino { get { return comPort; } set { comPort = value; } }
		public static string portCOM { get { return comPort; } set { comPort = value; } }

		///<summary>
		/// Début de la connexion (DateTime.Ticks)
		///</summary>
		public static long ConnectionStartTicks;

		///<summary>
		/// Autres noms de la fonction du journal
		///</summary>
		public static void Create_Text_from_Hex(string texte, bool trame)
		{
			Log(texte, trame);
		}

		public static void Warning(string texte)
		{
			Log(texte, false);
		}

		///<summary>
		/// Interface détectée par la recherche Bluetooth : c'est l'interface sélectionnée (InterfaceSelectionnee)
		///</summary>
		public static Interface AutoInterface { get { return InterfaceSelectionnee; } set { InterfaceSelectionnee = value; } }

		///<summary>
		/// Liaison de l'interface Bluetooth : la même que Adapter
		///</summary>
		public static SerialPortClient obd2conn { get { return Adapter; } }

		///<summary>
		/// Attente de la réponse à "ate1" (ms) : la seconde que la recherche laisse à "ati"
		///</summary>
		public static uint Minimum_ReqTouch = 1000;

		///<summary>
		/// Un port a répondu "ELM" à la recherche Bluetooth
		///</summary>
		public static bool bCommonBluetooth;

		///<summary>
		/// Liaison Wi-Fi fixe : l'interface n'est jointe que par un port série (USB ou Bluetooth)
		///</summary>
		public static bool StaticWifi()
		{
			return false;
		}

		///<summary>
		/// Version du logiciel de l'interface GALRAZO lue dans sa réponse, et sa date
		///</summary>
		public static Version galraZoVersion;
		public static string galraZoDate;

		///<summary>
		/// Version de référence du logiciel de l'interface GALRAZO ("il faut etre en 4.0.0.032 ou plus")
		///</summary>
		public static Version SoftwareVersion2 = new Version("4.0.0.032");

		///<summary>
		/// Clé (sous HKEY_CURRENT_USER) et valeur du port Bluetooth mémorisé : noms cachés,
		/// chacun remplacé par son propre nom
		///</summary>
		public static string k_registrykey = "k_registrykey";
		public static string k_pong = "k_pong";

		///<summary>
		/// Textes de la recherche Bluetooth : textes cachés, chacun remplacé par son propre nom
		///</summary>
		public static string ScanTxt = "ScanTxt";
		public static string NoBluetooth = "NoBluetooth";
		public static string Attention = "Attention";
		public static string Attentionp = "Attentionp";
		public static string NoEarlierConnect = "NoEarlierConnect";
		public static string LastConnect = "LastConnect";
		public static string Stand = "Stand";
		public static string Diagnostic8 = "Diagnostic8";
		public static string DiagnosticO = "DiagnosticO";
		public static string PortRefuse = "PortRefuse";
		public static string PortOverTime = "PortOverTime";
		public static string PortOpened = "PortOpened";
		public static string PortError = "PortError";
		public static string PortResetSearch = "PortResetSearch";
		public static string RadioMeasuringN = "RadioMeasuringN";
		public static string PortEmpty = "PortEmpty";
		public static string PortConnect = "PortConnect";
		public static string PortResponse = "PortResponse";
		public static string RegistryBluetoothErr = "RegistryBluetoothErr";
		public static string PortBTStationConnectTry = "PortBTStationConnectTry";
		public static string PortBTStationConnectErr = "PortBTStationConnectErr";
		public static string RetryDevice = "RetryDevice";
		public static string MDDSwifiNotFind = "MDDSwifiNotFind";
		public static string CrLfStation = "CrLfStation";
		public static string StopScanFound = "StopScanFound";
		public static string StopScanNotFound = "StopScanNotFound";
		public static string StopScanOBD = "StopScanOBD";
		public static string StopScanOBDARMZero = "StopScanOBDARMZero";
		public static string StopScanOBDARMOk = "StopScanOBDARMOk";
		public static string StopScanOBDARMSttbFound = "StopScanOBDARMSttbFound";
		public static string StopScanOBDARMOther = "StopScanOBDARMOther";
		public static string VersionSmpmLogin = "VersionSmpmLogin";
	}
}
