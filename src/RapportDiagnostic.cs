namespace ObdDiagScanWpf
{
	/// <summary>
	/// Report container holding its items grouped by category; ListeReportItem stays null until
	/// assigned.
	/// </summary>
	public class RapportDiagnostic
	{
		public RapportDiagnostic()
		{
		}

		///<summary>
		/// liste de tous les objets du rapport (par categorie)
		///</summary>
		public System.Collections.Generic.List<ReportItem> ListeReportItem { get; set; }
		}// De la classe
}
