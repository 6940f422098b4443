namespace ObdDiagScanWpf
{
	/// <summary>
	/// Stand-in: the program's texts are read through this class by number or by name, and their
	/// data is not part of the source. Each call returns what it was asked for (the number as
	/// decimal text, the key or the member name), so two different requests still give two
	/// different texts. Nothing is decoded.
	/// </summary>
	internal static partial class Localizer
	{
		public static string ge(int id)
		{
			return id.ToString();
		}
	}
}
