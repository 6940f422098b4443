/// <summary>
/// Stand-in: the program's texts are read through this table by number, and the table's data is
/// not part of the source. Each call returns the number it was asked for, as decimal text, so two
/// different numbers still give two different texts. Nothing is decoded.
/// </summary>
internal static class StringTable
{
	public static string ge(int id)
	{
		return id.ToString();
	}
}
