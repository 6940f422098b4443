/*
 * Exposes a fixed set of read-only static text properties. None of them holds state or depends on
 * another, so they can be read in any order, and two reads of one property give equal strings.
 */
namespace Localisation_ObdDiagScan
{
	/// <summary>
	/// Stand-in: the program's localised texts are read through these properties, and their data
	/// is not part of the source. Each property returns its own name. Nothing is decoded.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The returned literal must be spelled exactly like the property, so renaming one without
		/// the other makes the text differ from the name callers use.
		/// </summary>
		public static string cend { get { return "cend"; } }
		public static string cenm { get { return "cenm"; } }
		public static string cenn { get { return "cenn"; } }
		public static string ceno { get { return "ceno"; } }
		public static string cenp { get { return "cenp"; } }
		public static string cenq { get { return "cenq"; } }
		public static string cenr { get { return "cenr"; } }
		public static string cent { get { return "cent"; } }
		public static string ceo { get { return "ceo"; } }
		public static string ceu { get { return "ceu"; } }
		public static string ceuy { get { return "ceuy"; } }
		public static string ceuz { get { return "ceuz"; } }
		/// <summary>
		/// The returned text is the identifier as written, underscore included, so default_value
		/// gives "default_value" and not a phrase with a space.
		/// </summary>
		public static string default_value { get { return "default_value"; } }
		public static string gdjc { get { return "gdjc"; } }
		public static string gdjca { get { return "gdjca"; } }
		public static string gdjca1 { get { return "gdjca1"; } }
		public static string gdjca2 { get { return "gdjca2"; } }
		public static string gdjcaa { get { return "gdjcaa"; } }
		public static string gdjcab { get { return "gdjcab"; } }
		public static string gdjcada { get { return "gdjcada"; } }
		public static string gdjcada1 { get { return "gdjcada1"; } }
		public static string gdjcae { get { return "gdjcae"; } }
		public static string gdjcbw { get { return "gdjcbw"; } }
		public static string gdjcbx { get { return "gdjcbx"; } }
		public static string gdjcby { get { return "gdjcby"; } }
		public static string gdjcc { get { return "gdjcc"; } }
		public static string gdjccl { get { return "gdjccl"; } }
		public static string gdjccm { get { return "gdjccm"; } }
		public static string gdjcd { get { return "gdjcd"; } }
		public static string gdjce { get { return "gdjce"; } }
		public static string gdjcf { get { return "gdjcf"; } }
		public static string gdjcg { get { return "gdjcg"; } }
		public static string gdjcuy { get { return "gdjcuy"; } }
		public static string partesp { get { return "partesp"; } }
		public static string pt { get { return "pt"; } }
		public static string stx { get { return "stx"; } }
		/// <summary>
		/// A property added here should return a literal equal to its name, as every property above
		/// does.
		/// </summary>
		public static string txt_retval { get { return "txt_retval"; } }
	}
}
