using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

/// <summary>
/// A pseudo-terminal pair opened by the tests: the program's SerialPortClient opens the slave
/// side as its port, and the test plays the adapter on the master side.
/// </summary>
internal sealed class PseudoTerminal : IDisposable
{
	[DllImport("libc", SetLastError = true)]
	private static extern int posix_openpt(int flags);

	[DllImport("libc", SetLastError = true)]
	private static extern int grantpt(int fd);

	[DllImport("libc", SetLastError = true)]
	private static extern int unlockpt(int fd);

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr ptsname(int fd);

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

	[DllImport("libc", SetLastError = true)]
	private static extern int fcntl(int fd, int cmd, int arg);

	[DllImport("libc")]
	private static extern int close(int fd);

	private const int O_RDWR = 2;
	private const int O_NOCTTY = 0x100;
	private const int F_SETFL = 4;
	private const int O_NONBLOCK = 0x800;

	private readonly int master;

	public string SlavePath { get; }

	public PseudoTerminal()
	{
		master = posix_openpt(O_RDWR | O_NOCTTY);
		if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
		{
			throw new InvalidOperationException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
		}
		fcntl(master, F_SETFL, O_NONBLOCK);
		SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
	}

	/// <summary>
	/// What the adapter sends to the program.
	/// </summary>
	public void Write(string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		write(master, bytes, (IntPtr)bytes.Length);
	}

	/// <summary>
	/// What the program sent to the adapter, gathered for the given time.
	/// </summary>
	public string ReadFor(int milliseconds)
	{
		StringBuilder text = new StringBuilder();
		byte[] buffer = new byte[256];
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < end)
		{
			long n = (long)read(master, buffer, (IntPtr)buffer.Length);
			if (n > 0)
			{
				text.Append(Encoding.ASCII.GetString(buffer, 0, (int)n));
			}
			else
			{
				Thread.Sleep(10);
			}
		}
		return text.ToString();
	}

	public void Dispose()
	{
		close(master);
	}
}
