namespace ObdDiagScanWpf
{
	public partial class ReportElement
	{
		///<summary>
		/// Style du texte dans le rapport (les pages le nomment chacune à sa façon)
		///</summary>
		public enum ReportFontStyle
		{
			Italic,
			bold,
			FORMAT_BOLD = bold,
			BoldUnderline
		}

		///<summary>
		/// Alignement du texte dans le rapport
		///</summary>
		public enum ReportAlignment
		{
			center,
			Centre = center,
			ALIGNEMENT_CENTER = center,
			cellule_align_left
		}
	}
}
