/*
 * Field order and types follow the message structure that MAPISendMail receives, so reordering
 * fields breaks marshaling; MapiMailSender fills only Subject, NoteText and the two pointer and
 * count pairs.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public sealed class MapiMessage
{
	public int Reserved;

	public string Subject;

	public string NoteText;

	public string MessageType;

	public string DateReceived;

	public string ConversationId;

	public int Flags;

	public IntPtr Originator;

	public int RecipientCount;

	public IntPtr Recipients;

	public int FileCount;

	public IntPtr Files;

	public MapiMessage()
	{
	}
}
