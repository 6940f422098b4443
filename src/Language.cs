namespace ObdDiagScan
{
	/// <summary>
	/// Stand-in: the program's messages are read through this class by key, and their data is not
	/// part of the source. Each call returns the key it was asked for. Nothing is decoded.
	/// </summary>
	internal static class Language
	{
		public static string GetMessage(string cle)
		{
			return cle;
		}
	}
}
