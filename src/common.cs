namespace ObdDiagScanWpf
{
	/// <summary>
	/// Variables communes de la fenêtre principale. Les données partagées avec les pages sont
	/// celles de Variables_globales.
	/// </summary>
	public static class common
	{
		public struct Pagination
		{
			public int currPage;
			public int pageSize;
		}

		///<summary>
		/// Pagination de la liste des défauts
		///</summary>
		public static Pagination dtcPaging;

		///<summary>
		/// Programme de mise à jour
		///</summary>
		public static string updaterPath;

		///<summary>
		/// Gestion du temps d'essai
		///</summary>
		public static GestionDateHeure dateTimeCheck;

		public static bool isRegistered;

		public static bool askBeforeExit
		{
			get { return Variables_globales.DemanderAvantDeQuitter; }
			set { Variables_globales.DemanderAvantDeQuitter = value; }
		}

		public static void write_log(string texte, bool trame)
		{
			Variables_globales.Log(texte, trame);
		}
	}
}
