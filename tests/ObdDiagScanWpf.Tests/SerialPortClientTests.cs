using System;
using System.Threading;
using ObdDiagScanWpf;
using Xunit;

/// <summary>
/// SerialPortClient as the program opens it, on the slave side of a pseudo-terminal; the test
/// answers as the adapter on the master side.
/// </summary>
public class SerialPortClientTests : IDisposable
{
	// The adapter's prompt, as the program's own table gives it.
	private static readonly string Terminator = StringTable.ge(617609254);

	// The text ReadResponse puts after each byte of a joined reply, from the same table.
	private static readonly string Separator = StringTable.ge(617576851);

	private readonly PseudoTerminal adapter = new PseudoTerminal();

	private readonly SerialPortClient client = new SerialPortClient();

	public SerialPortClientTests()
	{
		Variables_globales.InterfaceSelectionnee = Variables_globales.Interface.ELM_Usb_8bits;
		client.Open(adapter.SlavePath, 38400);
	}

	public void Dispose()
	{
		client.Close();
		adapter.Dispose();
	}

	[Fact]
	public void All_lines_then_the_terminator_returns_0()
	{
		adapter.Write("41 00 BE 3F A8 13\r41 00 98 18 80 10\r" + Terminator);
		uint count = 2u;

		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 1000u, false);

		Assert.Equal(0u, status);
		Assert.Equal(2u, count);
		Assert.Equal("41 00 BE 3F A8 13", lines[0].Text);
		Assert.Equal("41 00 98 18 80 10", lines[1].Text);
		Assert.Equal(8, lines.Length);
	}

	[Fact]
	public void All_lines_without_the_terminator_returns_1()
	{
		adapter.Write("41 0C 1A F8\r");
		uint count = 1u;

		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 400u, false);

		Assert.Equal(1u, status);
		Assert.Equal(1u, count);
		Assert.Equal("41 0C 1A F8", lines[0].Text);
	}

	[Fact]
	public void Timeout_with_the_terminator_returns_2_and_the_lines_read()
	{
		adapter.Write("41 0D 00\r" + Terminator);
		uint count = 3u;

		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 400u, false);

		Assert.Equal(2u, status);
		Assert.Equal(1u, count);
		Assert.Equal("41 0D 00", lines[0].Text);
	}

	[Fact]
	public void Timeout_without_the_terminator_returns_3()
	{
		uint count = 1u;

		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 300u, false);

		Assert.Equal(3u, status);
		Assert.Equal(0u, count);
		Assert.Equal(string.Empty, lines[0].Text);
	}

	[Fact]
	public void No_line_asked_returns_7_without_reading()
	{
		adapter.Write("41 00 BE 3F A8 13\r" + Terminator);
		uint count = 0u;

		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 300u, false);

		Assert.Equal(7u, status);
		Assert.Equal(0u, count);
		// The reply is still waiting on the port, untouched.
		Thread.Sleep(200);
		Assert.Equal("41 00 BE 3F A8 13\r" + Terminator, client.ReadAvailable());
	}

	[Fact]
	public void Send_writes_the_text_then_a_carriage_return()
	{
		client.Send("ATZ");

		Assert.Equal("ATZ\r", adapter.ReadFor(300));
	}

	[Fact]
	public void Flush_discards_what_is_buffered_and_restarts_the_time_base()
	{
		adapter.Write("STOPPED\r" + Terminator);
		WaitForBytes();
		Thread.Sleep(1000);

		client.Flush();
		adapter.Write("41 0D 00\r" + Terminator);
		uint count = 1u;
		uint status = client.ReadResponseLines(out TimedLine[] lines, ref count, 1000u, false);

		Assert.Equal(0u, status);
		Assert.Equal("41 0D 00", lines[0].Text);
		// Counted from the Flush, not from the Open 1.5 s earlier.
		Assert.True(lines[0].ElapsedMs < 1000u, lines[0].ElapsedMs.ToString());
	}

	[Fact]
	public void Multi_frame_reply_is_joined_byte_by_byte()
	{
		// First frame (PCI 10, 0x14 = 20 bytes, 6 of them here), then two consecutive frames of 7.
		adapter.Write("7E8 10 14 49 02 01 31 44 34\r7E8 21 47 50 30 30 52 35 35\r7E8 22 42 31 32 33 34 35 36\r");
		string[] bytes = "49 02 01 31 44 34 47 50 30 30 52 35 35 42 31 32 33 34 35 36".Split(' ');

		uint status = client.ReadResponse(out TimedLine reply, 1000u, Variables_globales.Interface.GALRAZO_Usb);

		Assert.Equal(0u, status);
		Assert.Equal(string.Concat(Array.ConvertAll(bytes, b => b + Separator)).Trim(), reply.Text);
	}

	[Fact]
	public void Count_line_of_fewer_than_7_bytes_returns_7()
	{
		// The count line as the code reads it: four characters, the byte count in characters 1-2.
		adapter.Write("\n006\r");

		uint status = client.ReadResponse(out TimedLine reply, 1000u, Variables_globales.Interface.ELM_Usb_8bits);

		Assert.Equal(7u, status);
		Assert.Equal("006", reply.Text);
	}

	[Theory]
	[InlineData("", Variables_globales.Interface.GALRAZO_Usb, 9u, "")]
	[InlineData("", Variables_globales.Interface.ELM_Usb_8bits, 7u, "")]
	// The count line (0x14 = 20 bytes, so 3 frames), then only the first frame: the text read so far.
	[InlineData("\n014\r0: 49 02 01 31 44 34\r", Variables_globales.Interface.ELM_Usb_8bits, 7u, "0140: 49 02 01 31 44 34")]
	public void Reply_cut_short_by_the_timeout(string sent, Variables_globales.Interface interfaceType, uint expected, string expectedText)
	{
		adapter.Write(sent);

		uint status = client.ReadResponse(out TimedLine reply, 400u, interfaceType);

		Assert.Equal(expected, status);
		Assert.Equal(expectedText, reply.Text);
	}

	private void WaitForBytes()
	{
		DateTime end = DateTime.Now.AddSeconds(2);
		while (client.Port.BytesToRead == 0 && DateTime.Now < end)
		{
			Thread.Sleep(10);
		}
	}
}
