using System;
using System.Runtime.InteropServices;

/// <summary>
/// Field order and types mirror the native MapiRecipDesc of Simple MAPI.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class MapiRecipDesc
{
	public int reserved;

	public int recipClass;

	public string name;

	public string address;

	public int eIDSize;

	public IntPtr entryID;
}

/// <summary>
/// Field order and types mirror the native MapiFileDesc of Simple MAPI.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class MapiFileDesc
{
	public int reserved;

	public int flags;

	public int position;

	public string path;

	public string name;

	public IntPtr type;
}

internal sealed partial class MapiMailSender
{
	/// <summary>
	/// Recipient class of Simple MAPI (MAPI_TO, MAPI_CC, MAPI_BCC).
	/// </summary>
	private enum RecipientType
	{
		To = 1,
		Cc = 2,
		Bcc = 3
	}
}
