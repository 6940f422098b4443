namespace ObdDiagScanWpf
{
	///<summary>
	/// Une ligne du tableau du freeze frame : code du PID, libellé, valeur lue et unité
	///</summary>
	public class ParameterRow
	{
		private string code = string.Empty;
		private string lib = string.Empty;
		private string value = string.Empty;
		private string unit = string.Empty;

		public void Setcode(string texte) { code = texte; }
		public string Getcode() { return code; }

		public void Setlib(string texte) { lib = texte; }
		public string Getlib() { return lib; }

		public void Setvalue(string texte) { value = texte; }
		public string Getvalue() { return value; }

		public void Setunit(string texte) { unit = texte; }
		public string Getunit() { return unit; }
	}
}
