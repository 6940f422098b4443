namespace ObdDiagScanWpf
{
	/// <summary>
	/// Noms que UsbEtape4 donne aux variables globales : chacun lit et écrit le stockage de
	/// Variables_globales.
	/// </summary>
	public static class VarGlobSave
	{
		///<summary>
		/// Liaison série de l'interface : Adapter
		///</summary>
		public static SerialPortClient cmndlink { get { return Variables_globales.Adapter; } }

		///<summary>
		/// Port ouvert (choisi par UsbEtape1) et vitesse en cours : comPort et Baudrate5
		///</summary>
		public static string PortNameSave { get { return Variables_globales.comPort; } set { Variables_globales.comPort = value; } }
		public static int BaudRateEncour { get { return Variables_globales.Baudrate5; } set { Variables_globales.Baudrate5 = value; } }

		///<summary>
		/// Vitesses essayées dans l'ordre quand la vitesse mémorisée ne répond pas : 38400 (ELM327,
		/// liaison Bluetooth), 9600 (recherche Bluetooth), 115200 (interfaces STN / OBDLink)
		///</summary>
		public static int[] BaudRateToTest = { 38400, 9600, 115200 };

		///<summary>
		/// Attente des réponses de l'interface après la connexion (ms), comme pour la première réponse
		///</summary>
		public static uint Timeout = 3000;

		///<summary>
		/// Demander avant de quitter : DemanderAvantDeQuitter
		///</summary>
		public static bool ExitApp { get { return Variables_globales.DemanderAvantDeQuitter; } set { Variables_globales.DemanderAvantDeQuitter = value; } }

		///<summary>
		/// Lecture des réponses : nombre de lignes (MessageCount), état (ReceiveStatus), lignes (Responses)
		///</summary>
		public static ref uint pLength2 => ref Variables_globales.MessageCount;
		public static uint ConfigGetted { get { return Variables_globales.ReceiveStatus; } set { Variables_globales.ReceiveStatus = value; } }
		public static ref ResponseLine[] rConfigTable2 => ref Variables_globales.Responses;

		///<summary>
		/// Interface CAN (OBDLink) et boîtier K-Line détectés
		///</summary>
		public static bool bOBDLink_CAN;
		public static bool bKLine_CAN;

		///<summary>
		/// Autres noms de la fonction du journal
		///</summary>
		public static void SendMessageDebug(string texte)
		{
			Variables_globales.Log(texte, false);
		}

		public static void GenFctDBG_Val(string texte, bool trame)
		{
			Variables_globales.Log(texte, trame);
		}
	}
}
