/*
 * Exposes the program's texts through properties grouped under a nested static class, read as
 * SoftString.conf followed by the property name. Each getter returns a constant literal with no
 * lookup or shared state, so reads cannot fail and may happen in any order. Both classes are
 * internal and hold no fields.
 */
namespace ObdDiagScanWpf
{
	/// <summary>
	/// Stand-in: the program's texts are read through these properties, and their data is not part
	/// of the source. Each property returns its own name. Nothing is decoded.
	/// </summary>
	internal static class SoftString
	{
		/// <summary>
		/// The nested class only groups the properties. It has no members besides these getters and
		/// needs no initialization before the first read.
		/// </summary>
		internal static class conf
		{
			/// <summary>
			/// All names in this group differ and each getter returns its own literal, so no two
			/// properties here yield the same text.
			/// </summary>
			public static string aii { get { return "aii"; } }
			public static string aik { get { return "aik"; } }
			public static string ain { get { return "ain"; } }
			public static string aio { get { return "aio"; } }
			public static string aip { get { return "aip"; } }
			public static string akh { get { return "akh"; } }
			public static string aki { get { return "aki"; } }
			public static string ala { get { return "ala"; } }
			public static string alc { get { return "alc"; } }
			public static string ald { get { return "ald"; } }
			public static string ale { get { return "ale"; } }
			public static string alf { get { return "alf"; } }
			public static string alg { get { return "alg"; } }
			public static string als { get { return "als"; } }
			public static string alt { get { return "alt"; } }
			public static string alu { get { return "alu"; } }
			public static string alz { get { return "alz"; } }
			public static string ama { get { return "ama"; } }
			public static string amb { get { return "amb"; } }
			public static string amd { get { return "amd"; } }
			public static string amg { get { return "amg"; } }
			public static string amh { get { return "amh"; } }
			public static string ami { get { return "ami"; } }
			public static string amj { get { return "amj"; } }
			public static string amk { get { return "amk"; } }
			public static string aml { get { return "aml"; } }
			public static string amn { get { return "amn"; } }
			public static string amo { get { return "amo"; } }
			public static string ang { get { return "ang"; } }
			public static string apw { get { return "apw"; } }
			public static string dblp { get { return "dblp"; } }
			public static string ild { get { return "ild"; } }
			public static string imp { get { return "imp"; } }
			public static string ina { get { return "ina"; } }
			public static string ini { get { return "ini"; } }
		}
	}
}
