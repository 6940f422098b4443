/*
 * Hands out texts in three ways: ge and GetString format a number, Get_string passes a string key
 * back, and the Tx properties each return their own identifier. Nothing is cached or shared
 * between calls, so callers may mix these ways freely. The same number asked for by method and by
 * property gives different text.
 */
namespace ObdDiagScanWpf
{
	/// <summary>
	/// Stand-in: the program's texts are read through this class by number or by name, and their
	/// data is not part of the source. Each call returns what it was asked for (the number as
	/// decimal text, the key or the member name), so two different requests still give two
	/// different texts. Nothing is decoded.
	/// </summary>
	internal static class Localizer
	{
		/// <summary>
		/// ge and GetString have the same body: ge(549) and GetString(549) both give "549", whereas
		/// the Tx549 property gives "Tx549".
		/// </summary>
		public static string ge(int id)
		{
			// int.ToString() formats with the current culture and no padding, so ge(30) gives
			// "30", not the "030" of Tx030, and a negative id comes back with the culture's
			// negative sign.
			return id.ToString();
		}

		/// <summary>
		/// Same body as ge under another name; changing one without the other would make the two
		/// lookups disagree for the same id.
		/// </summary>
		public static string GetString(int id)
		{
			return id.ToString();
		}

		/// <summary>
		/// The key comes back as given, with no trimming or case change: Get_string("Tx549") equals
		/// the Tx549 property, and a null key returns null.
		/// </summary>
		public static string Get_string(string cle)
		{
			return cle;
		}

		/// <summary>
		/// Each Tx property returns "Tx" plus the digits of its own name, and the numbers are not
		/// consecutive: Tx031 is followed by Tx309.
		/// </summary>
		public static string Tx030 { get { return "Tx030"; } }

		public static string Tx031 { get { return "Tx031"; } }

		public static string Tx309 { get { return "Tx309"; } }

		public static string Tx324 { get { return "Tx324"; } }

		public static string Tx335 { get { return "Tx335"; } }

		public static string Tx343 { get { return "Tx343"; } }

		public static string Tx356 { get { return "Tx356"; } }

		public static string Tx357 { get { return "Tx357"; } }

		/// <summary>
		/// Tx551 is followed by Tx553, so code that uses a Tx name must pick one declared here or
		/// it will not compile.
		/// </summary>
		public static string Tx549 { get { return "Tx549"; } }

		public static string Tx550 { get { return "Tx550"; } }

		public static string Tx551 { get { return "Tx551"; } }

		public static string Tx553 { get { return "Tx553"; } }

		public static string Tx554 { get { return "Tx554"; } }

		public static string Tx555 { get { return "Tx555"; } }

		public static string Tx556 { get { return "Tx556"; } }

		public static string Tx557 { get { return "Tx557"; } }

		public static string Tx562 { get { return "Tx562"; } }

		public static string Tx563 { get { return "Tx563"; } }

		public static string Tx564 { get { return "Tx564"; } }

		public static string Tx565 { get { return "Tx565"; } }

		public static string Tx567 { get { return "Tx567"; } }

		public static string Tx568 { get { return "Tx568"; } }

		public static string Tx570 { get { return "Tx570"; } }

		public static string Tx571 { get { return "Tx571"; } }

		public static string Tx572 { get { return "Tx572"; } }

		public static string Tx573 { get { return "Tx573"; } }

		public static string Tx574 { get { return "Tx574"; } }

		public static string Tx575 { get { return "Tx575"; } }

		public static string Tx576 { get { return "Tx576"; } }

		public static string Tx577 { get { return "Tx577"; } }

		public static string Tx578 { get { return "Tx578"; } }

		public static string Tx579 { get { return "Tx579"; } }

		public static string Tx580 { get { return "Tx580"; } }

		public static string Tx581 { get { return "Tx581"; } }

		public static string Tx583 { get { return "Tx583"; } }

		public static string Tx584 { get { return "Tx584"; } }

		public static string Tx585 { get { return "Tx585"; } }

		public static string Tx586 { get { return "Tx586"; } }

		public static string Tx587 { get { return "Tx587"; } }

		public static string Tx588 { get { return "Tx588"; } }

		public static string Tx590 { get { return "Tx590"; } }

		public static string Tx591 { get { return "Tx591"; } }

		public static string Tx592 { get { return "Tx592"; } }

		public static string Tx593 { get { return "Tx593"; } }

		public static string Tx594 { get { return "Tx594"; } }

		public static string Tx595 { get { return "Tx595"; } }

		public static string Tx596 { get { return "Tx596"; } }

		public static string Tx598 { get { return "Tx598"; } }

		public static string Tx599 { get { return "Tx599"; } }

		/// <summary>
		/// Names are padded to three digits, as Tx030 and Tx031 show, so a name built from a number
		/// needs that padding to match.
		/// </summary>
		public static string Tx602 { get { return "Tx602"; } }

		public static string Tx603 { get { return "Tx603"; } }

		public static string Tx604 { get { return "Tx604"; } }

		public static string Tx606 { get { return "Tx606"; } }

		public static string Tx608 { get { return "Tx608"; } }

		public static string Tx610 { get { return "Tx610"; } }

		public static string Tx611 { get { return "Tx611"; } }

		public static string Tx612 { get { return "Tx612"; } }

		public static string Tx613 { get { return "Tx613"; } }

		public static string Tx615 { get { return "Tx615"; } }

		public static string Tx616 { get { return "Tx616"; } }

		public static string Tx617 { get { return "Tx617"; } }

		public static string Tx618 { get { return "Tx618"; } }

		public static string Tx619 { get { return "Tx619"; } }

		public static string Tx620 { get { return "Tx620"; } }

		public static string Tx621 { get { return "Tx621"; } }

		public static string Tx622 { get { return "Tx622"; } }

		public static string Tx623 { get { return "Tx623"; } }

		public static string Tx624 { get { return "Tx624"; } }

		public static string Tx625 { get { return "Tx625"; } }

		public static string Tx626 { get { return "Tx626"; } }

		public static string Tx627 { get { return "Tx627"; } }

		public static string Tx628 { get { return "Tx628"; } }

		public static string Tx629 { get { return "Tx629"; } }

		public static string Tx630 { get { return "Tx630"; } }

		public static string Tx631 { get { return "Tx631"; } }

		public static string Tx632 { get { return "Tx632"; } }

		public static string Tx633 { get { return "Tx633"; } }

		public static string Tx634 { get { return "Tx634"; } }

		public static string Tx635 { get { return "Tx635"; } }

		public static string Tx636 { get { return "Tx636"; } }

		public static string Tx637 { get { return "Tx637"; } }

		public static string Tx638 { get { return "Tx638"; } }

		/// <summary>
		/// Tx639 is the highest number among these properties, while the string-keyed Get_string
		/// accepts any key.
		/// </summary>
		public static string Tx639 { get { return "Tx639"; } }
	}
}
