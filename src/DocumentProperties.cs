internal sealed partial class DocumentProperties
{
	private string title;

	private string author;

	private string subject;

	private string keywords;

	private string creator;

	/// <summary>
	/// Sets nothing, so all five string fields start as null.
	/// </summary>
	public DocumentProperties()
	{
	}
}
