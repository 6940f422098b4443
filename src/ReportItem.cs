/*
 * Pairs a title with an untyped object list, both initially null.
 */
using System.Collections.Generic;

namespace ObdDiagScanWpf
{
	public class ReportItem
	{
		public ReportItem()
		{
		}

		public string Titre { get; set; }

		public List<object> ListeDesObjets { get; set; }
		}// De la classe
}
