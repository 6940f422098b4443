/*
 * Collects recipients and attachment paths in lists until SendMail turns them into unmanaged
 * arrays and passes them to MAPISendMail. After the call it logs any result above 1, frees the
 * arrays and clears both lists, so each send starts empty. m_error keeps the last result so
 * GetErrorMessage can describe it. Recipients and attachments must be added before each send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ObdDiagScanWpf;

internal sealed partial class MapiMailSender
{
	/// <summary>
	/// Result of the last MAPISendMail call, read by GetErrorMessage.
	/// </summary>
	private int m_error;

	[DllImport("MAPI32.DLL", EntryPoint = "MAPISendMail")]
	private static extern int MAPISendMail(IntPtr m_session, IntPtr m_hwnd, MapiMessage message, int m_flg, int m_reserved);

	/// <summary>
	/// Holds 27 messages, indexed by result code 0 to 26.
	/// </summary>
	private readonly string[] m_errors = new string[]
	{
		StringTable.ge(617549487),
		StringTable.ge(617549466),
		StringTable.ge(617549453),
		StringTable.ge(617549550),
		StringTable.ge(617549513),
		StringTable.ge(617549373),
		StringTable.ge(617549343),
		StringTable.ge(617549431),
		StringTable.ge(617549419),
		StringTable.ge(617549383),
		StringTable.ge(617549743),
		StringTable.ge(617549817),
		StringTable.ge(617549769),
		StringTable.ge(617549614),
		StringTable.ge(617549682),
		StringTable.ge(617549677),
		StringTable.ge(617549647),
		StringTable.ge(617549984),
		StringTable.ge(617549981),
		StringTable.ge(617550075),
		StringTable.ge(617550032),
		StringTable.ge(617549874),
		StringTable.ge(617549825),
		StringTable.ge(617549951),
		StringTable.ge(617549908),
		StringTable.ge(617550261),
		StringTable.ge(617550231)
	};

	/// <summary>
	/// Pending recipients; CleanupRecipientsAttachments empties this list and m_attachments after
	/// every send.
	/// </summary>
	private List<MapiRecipDesc> m_recips = new List<MapiRecipDesc>();

	private List<string> m_attachments = new List<string>();

	public MapiMailSender()
	{
	}

	public bool AddTo(string recipient)
	{
		return this.AddRecipient(recipient, MapiMailSender.RecipientType.To);
	}

	public bool AddCc(string recipient)
	{
		return this.AddRecipient(recipient, MapiMailSender.RecipientType.Cc);
	}

	public bool AddBcc(string recipient)
	{
		return this.AddRecipient(recipient, MapiMailSender.RecipientType.Bcc);
	}

	public void AddAttachment(string strAttachmentFileName)
	{
		this.m_attachments.Add(strAttachmentFileName);
	}

	/// <summary>
	/// The two public sends differ only in the flag value passed to MAPISendMail: 9 here and 1 in
	/// SendMailSilently.
	/// </summary>
	public int SendMail(string strSubject, string strBody)
	{
		return this.SendMail(strSubject, strBody, 9);
	}

	public int SendMailSilently(string strSubject, string strBody)
	{
		return this.SendMail(strSubject, strBody, 1);
	}

	private int SendMail(string strSubject, string strBody, int intFlg)
	{
		MapiMessage mapiMessage = new MapiMessage();
		mapiMessage.Subject = strSubject;
		mapiMessage.NoteText = strBody;
		// Each pointer and count pair comes from an unmanaged array built here and freed in
		// CleanupRecipientsAttachments.
		mapiMessage.Recipients = this.GetRecipients(out mapiMessage.RecipientCount);
		mapiMessage.Files = this.GetAttachments(out mapiMessage.FileCount);
		// Passes null session and window handles, and stores the result before logging so that
		// GetErrorMessage reports this call.
		this.m_error = MapiMailSender.MAPISendMail(new IntPtr(0), new IntPtr(0), mapiMessage, intFlg, 0);
		// Results 0 and 1 are not logged; any larger code is.
		if (this.m_error > 1)
		{
			Variables_globales.Log(StringTable.ge(617550222) + this.GetErrorMessage(), false);
		}
		// Runs only after the call, because the message points into the arrays while MAPI reads
		// them.
		this.CleanupRecipientsAttachments(ref mapiMessage);
		return this.m_error;
	}

	/// <summary>
	/// Stores the text as the recipient name, with its class taken from RecipientType; the method
	/// always returns true.
	/// </summary>
	private bool AddRecipient(string strRecipient, MapiMailSender.RecipientType intType)
	{
		MapiRecipDesc mapiRecipDesc = new MapiRecipDesc();
		mapiRecipDesc.recipClass = (int)intType;
		mapiRecipDesc.name = strRecipient;
		this.m_recips.Add(mapiRecipDesc);
		return true;
	}

	private IntPtr GetRecipients(out int recipCount)
	{
		recipCount = 0;
		// With no recipients the pointer is null and the count stays 0.
		if (this.m_recips.Count == 0)
		{
			return IntPtr.Zero;
		}
		// Structures are written back to back; for example, three recipients of size s fill 3 * s
		// bytes at offsets 0, s and 2 * s.
		int num = Marshal.SizeOf(typeof(MapiRecipDesc));
		IntPtr intPtr = Marshal.AllocHGlobal(this.m_recips.Count * num);
		int num2 = (int)intPtr;
		foreach (MapiRecipDesc structure in this.m_recips)
		{
			Marshal.StructureToPtr(structure, (IntPtr)num2, false);
			num2 += num;
		}
		recipCount = this.m_recips.Count;
		return intPtr;
	}

	private IntPtr GetAttachments(out int fileCount)
	{
		fileCount = 0;
		if (this.m_attachments == null)
		{
			return IntPtr.Zero;
		}
		IntPtr result;
		// Zero attachments, or more than 20, send no files with a count of 0; with 21 paths none
		// is attached, yet the list is still cleared afterwards.
		if (this.m_attachments.Count <= 0 || this.m_attachments.Count > 20)
		{
			result = IntPtr.Zero;
		}
		else
		{
			int num = Marshal.SizeOf(typeof(MapiFileDesc));
			IntPtr intPtr = Marshal.AllocHGlobal(this.m_attachments.Count * num);
			MapiFileDesc structure = new MapiFileDesc();
			// Every file gets position -1, the file name taken from its path as name, and the full
			// text as path.
			structure.position = -1;
			int num2 = (int)intPtr;
			foreach (string text in this.m_attachments)
			{
				structure.name = Path.GetFileName(text);
				structure.path = text;
				Marshal.StructureToPtr(structure, (IntPtr)num2, false);
				num2 += num;
			}
			fileCount = this.m_attachments.Count;
			result = intPtr;
		}
		return result;
	}

	/// <summary>
	/// DestroyStructure frees the strings marshaled inside each element before the block itself is
	/// freed; the counts come from the message, so only written elements are touched.
	/// </summary>
	private void CleanupRecipientsAttachments(ref MapiMessage message)
	{
		int num = Marshal.SizeOf(typeof(MapiRecipDesc));
		int num2;
		if (message.Recipients != IntPtr.Zero)
		{
			num2 = (int)message.Recipients;
			for (int i = 0; i < message.RecipientCount; i++)
			{
				Marshal.DestroyStructure((IntPtr)num2, typeof(MapiRecipDesc));
				num2 += num;
			}
			Marshal.FreeHGlobal(message.Recipients);
		}
		if (message.Files != IntPtr.Zero)
		{
			num = Marshal.SizeOf(typeof(MapiFileDesc));
			num2 = (int)message.Files;
			for (int j = 0; j < message.FileCount; j++)
			{
				Marshal.DestroyStructure((IntPtr)num2, typeof(MapiFileDesc));
				num2 += num;
			}
			Marshal.FreeHGlobal(message.Files);
		}
		this.m_recips.Clear();
		this.m_attachments.Clear();
	}

	public string GetErrorMessage()
	{
		// Codes 0 to 26 index m_errors; a larger code is shown as its number between two texts.
		return (this.m_error <= 26) ? this.m_errors[this.m_error] : (StringTable.ge(617550314) + this.m_error.ToString() + StringTable.ge(617573224));
	}
}
