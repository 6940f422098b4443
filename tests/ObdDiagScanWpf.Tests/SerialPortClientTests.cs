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

	private readonly PseudoTerminal adapter = new PseudoTerminal();

	private readonly SerialPortClient client = new SerialPortClient();

	public SerialPortClientTests()
	{
		Variables_globales.ahd = Variables_globales.Interface.ELM_Usb_8bits;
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
}
