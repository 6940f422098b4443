namespace ObdDiagScanWpf
{
	public partial class ReportElement
	{
		/// <summary>
		/// One piece of report content with its font style, alignment and relative width.
		/// </summary>
		public ReportElement()
		{
		}

		///<summary>
		/// Contenu a afficher
		///</summary>
		public string Content { get; set; }
		public ReportFontStyle FontStyle { get; set; }
		public ReportAlignment Alignement { get; set; }
		public float Relative_width { get; set; }
		}// De la classe
}
