/*
 * Supplies the program's French interface texts as read-only static properties of one internal
 * class. Each getter returns a constant string literal, so a read does no lookup, touches no
 * shared state, cannot fail and needs no setup or call order. Being internal, the class is
 * reachable only from its own assembly.
 */
namespace ObdDiagScanWpf.Properties
{
	/// <summary>
	/// Stand-in: the program's French texts are read through these properties, and their data is
	/// not part of the source. Each property returns its own name. Nothing is decoded.
	/// </summary>
	internal static class Resources_french
	{
		/// <summary>
		/// Callers use these identifiers exactly as spelled here. Because nothing is looked up by
		/// key at run time, renaming a property breaks every reader at compile time instead.
		/// </summary>
		public static string A_varibale_refused { get { return "A_varibale_refused"; } }
		public static string An_variable_scanned { get { return "An_variable_scanned"; } }
		public static string Filtre { get { return "Filtre"; } }
		public static string Is_record { get { return "Is_record"; } }
		public static string NO_SYNCHRONISATION_POSSIBLE { get { return "NO_SYNCHRONISATION_POSSIBLE"; } }
		public static string NO_connect { get { return "NO_connect"; } }
		public static string NO_record { get { return "NO_record"; } }
		public static string New_Request { get { return "New_Request"; } }
		public static string Not_variable_avalaible { get { return "Not_variable_avalaible"; } }
		public static string PLEASE_CONNECT { get { return "PLEASE_CONNECT"; } }
		public static string SYNCHRONISATION { get { return "SYNCHRONISATION"; } }
		public static string Save_file_status { get { return "Save_file_status"; } }
		public static string Screenshot_Title { get { return "Screenshot_Title"; } }
		public static string Selected { get { return "Selected"; } }
		public static string Snapshot_exception { get { return "Snapshot_exception"; } }
		public static string Snapshot_sucessful { get { return "Snapshot_sucessful"; } }
		/// <summary>
		/// The tag and tag_graph properties are read like the others. The numbers in their names
		/// set no order or range that this code checks.
		/// </summary>
		public static string tag11 { get { return "tag11"; } }
		public static string tag4 { get { return "tag4"; } }
		public static string tag7 { get { return "tag7"; } }
		public static string tag8 { get { return "tag8"; } }
		public static string tag_graph1 { get { return "tag_graph1"; } }
		public static string tag_graph4 { get { return "tag_graph4"; } }
		public static string tag_graph5 { get { return "tag_graph5"; } }
		public static string time_graph { get { return "time_graph"; } }
		public static string txt_connect { get { return "txt_connect"; } }
		public static string txt_connecter { get { return "txt_connecter"; } }
		public static string txt_info { get { return "txt_info"; } }
	}
}
