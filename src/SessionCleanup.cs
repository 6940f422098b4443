namespace ObdDiagScanWpf
{
	/// <summary>
	/// Libère l'interface ouverte avant la fin du programme.
	/// </summary>
	public static class SessionCleanup
	{
		///<summary>
		/// Ferme le port de l'interface ; les erreurs sont ignorées
		///</summary>
		public static void FermerTousDriversUsbFtdi()
		{
			try
			{
				Variables_globales.Adapter.Close();
			}
			catch
			{
			}
		}
	}
}
