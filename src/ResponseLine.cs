namespace ObdDiagScanWpf
{
	/// <summary>
	/// Une ligne de réponse de l'interface : TimedLine (Serial.cs) sous un autre nom. Les pages
	/// lisent son texte et son temps sous les noms de leur version.
	/// </summary>
	public struct ResponseLine
	{
		public string Text;

		public uint ElapsedMs;

		public string answer { get { return Text; } set { Text = value; } }
		public string Response { get { return Text; } set { Text = value; } }
		public string Reponse { get { return Text; } set { Text = value; } }
		public string Data { get { return Text; } set { Text = value; } }

		public uint NbreEssaiReceptionTrame { get { return ElapsedMs; } set { ElapsedMs = value; } }
		public uint Code { get { return ElapsedMs; } set { ElapsedMs = value; } }

		public static implicit operator ResponseLine(TimedLine ligne)
		{
			return new ResponseLine { Text = ligne.Text, ElapsedMs = ligne.ElapsedMs };
		}
	}
}
