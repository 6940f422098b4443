namespace ObdDiagScanWpf
{
	/// <summary>
	/// Noms de la clé et des valeurs du registre (HKCU) du programme.
	/// </summary>
	public static class sinfo
	{
		public const string nax = "Software\\OBD";
		public const string nnc = "nnc";
		public const string nfo = "nfo";
		public const string ndo = "ndo";
		public const string nfr = "nfr";
		public const string nfk = "nfk";
		public const string nde = "nde";
		public const string ndn = "ndn";
		public const string nff = "nff";
		public const string nfp = "nfp";
		public const string nda = "nda";
		public const string ndc = "ndc";
		public const string nfv = "nfv";
	}
}
