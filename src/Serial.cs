/*
 * Talks line by line to a diagnostic adapter over a serial port and gathers its replies with
 * timing. Open must run first: it sets carriage return as the line terminator, a 100 ms read
 * timeout and the utime start mark. ReadResponseLines polls for up to max_resp single-line
 * replies, each stamped with milliseconds since that mark, and ReadResponse joins a multi-frame
 * reply into one text. Both return status codes that GetStatusText turns into messages, and Flush
 * discards pending input and restarts the time base.
 */
using System;
using System.IO.Ports;
using System.Threading;
using ObdDiagScanWpf;

/// <summary>
/// One reply line, with the milliseconds from Open or the last Flush to its arrival.
/// </summary>
public struct TimedLine
{
	public string Text;

	public uint ElapsedMs;

	public TimedLine(string text, uint elapsedMs)
	{
		this.Text = text;
		this.ElapsedMs = elapsedMs;
	}
}

public sealed partial class SerialPortClient
{
	/// <summary>
	/// Tick count set by Open and Flush; ReadResponseLines subtracts it to stamp each line.
	/// </summary>
	private long utime;

	public SerialPort Port;

	public SerialPortClient()
	{
	}

	/// <summary>
	/// Port is null if Open never ran; the empty catch absorbs that case and any close error.
	/// </summary>
	~SerialPortClient()
	{
		try
		{
			Port.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Maps the status codes returned by the read methods to texts; any code other than 0, 1, 2, 3,
	/// 7 and 9 gets the default text.
	/// </summary>
	public string GetStatusText(uint a)
	{
		string result = string.Empty;
		switch (a)
		{
			case 0:
				result = StringTable.ge(617609175);
				break;
			case 1:
				result = StringTable.ge(617608979);
				break;
			case 2:
				result = StringTable.ge(617609046);
				break;
			case 3:
				result = StringTable.ge(617609400);
				break;
			case 9:
				result = StringTable.ge(617609355);
				break;
			case 7:
				result = StringTable.ge(617609431);
				break;
			default:
				result = StringTable.ge(617609418);
				break;
		}
		return result;
	}

	public void Open(string port_name, int baud_rate)
	{
		Port = new SerialPort(port_name, baud_rate);
		Port.Open();
		// Carriage return (13) becomes NewLine, so Send ends each command with it and ReadLine
		// splits replies on it.
		char value = Convert.ToChar(13);
		Port.NewLine = Convert.ToString(value);
		// Each ReadLine gives up after 100 ms; the read loops swallow that and check their own
		// timeout in milliseconds.
		Port.ReadTimeout = 100;
		utime = DateTime.Now.Ticks;
	}

	public void Close()
	{
		Port.Close();
		Port.Dispose();
	}

	public void Send(string a)
	{
		Port.WriteLine(a);
	}

	public string ReadAvailable()
	{
		return Port.ReadExisting();
	}

	/// <summary>
	/// Reads up to max_resp reply lines, then waits for the prompt text within the same timeout,
	/// counted from the start of this call. Returns 0 if the prompt arrived after the lines, 1 if
	/// it did not, 2 or 3 when lines stop early with or without the prompt, and 7 on a max_resp of
	/// 0 or a failed split. max_resp is rewritten to the number of lines stored, and since the
	/// array has 8 entries, max_resp must not exceed 8.
	/// </summary>
	public uint ReadResponseLines(out TimedLine[] responses, ref uint max_resp, uint timeout, bool who_check_id_response)
	{
		long ticks = DateTime.Now.Ticks;
		string text = string.Empty;
		string text2 = string.Empty;
		uint sinceOpen;
		uint elapsed;
		uint count = 0u;
		uint result = 7u;
		responses = new TimedLine[8];
		for (int i = 0; i < 8; i++)
		{
			responses[i] = new TimedLine(string.Empty, 0u);
		}
		if (max_resp < 1u)
		{
			max_resp = 0u;
			return 7u;
		}
		while (true)
		{
			text = string.Empty;
			try
			{
				text = Port.ReadLine();
			}
			catch
			{
			}
			long ticks2 = DateTime.Now.Ticks;
			// Ticks are 100 ns, so dividing by 10000 gives milliseconds: sinceOpen counts from
			// utime and elapsed from this call's start.
			sinceOpen = (uint)((ticks2 - utime) / 10000L);
			elapsed = (uint)((ticks2 - ticks) / 10000L);
			// Nothing was read, so polling continues until elapsed passes timeout; then the
			// leftover input is searched for the prompt to choose code 2 or 3.
			if (text == string.Empty)
			{
				if (elapsed <= timeout)
				{
					continue;
				}
				max_resp = count;
				text = string.Empty;
				try
				{
					text = Port.ReadExisting();
				}
				catch
				{
				}
				if (text.Contains(StringTable.ge(617609254)))
				{
					result = 2u;
				}
				else
				{
					result = 3u;
				}
				return result;
			}
			// Line breaks and '>' become spaces and are trimmed off the ends.
			text = text.Replace('\r', ' ');
			text = text.Replace('\n', ' ');
			text = text.Replace('>', ' ');
			text = text.Trim();
			// For ZENTEVEL interfaces, a reply without spaces is split into a header of 3 or 2
			// characters plus byte pairs. The header length depends on Variables_globales.EnteteTroisCaracteres of
			// the text length.
			if (who_check_id_response & (Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GALRAZO_Usb | Variables_globales.InterfaceSelectionnee == Variables_globales.Interface.GALRAZO_Bluetooth))
			{
				char[] separator = new char[]
				{
					' '
				};
				// Only a reply without spaces is split; with a 3-character header, 7E80641 has (7
				// - 3) / 2 = 2 pairs and becomes 7E8, 06 and 41 joined by the separator text, and
				// an odd trailing character is dropped.
				if (text.Split(separator, StringSplitOptions.RemoveEmptyEntries).Length == 1)
				{
					try
					{
						if (Variables_globales.EnteteTroisCaracteres(text.Length))
						{
							text2 = text.Substring(0, 3);
							for (int pairs = (text.Length - 3) / 2, p = 0; p < pairs; p++)
							{
								text2 = text2 + StringTable.ge(617576851) + text.Substring(3 + 2 * p, 2);
							}
						}
						else
						{
							text2 = text.Substring(0, 2);
							for (int pairs = (text.Length - 2) / 2, p = 0; p < pairs; p++)
							{
								text2 = text2 + StringTable.ge(617576851) + text.Substring(2 + 2 * p, 2);
							}
						}
						text2 = text2.Trim();
						Variables_globales.Log(StringTable.ge(617609262) + text2, true);
					}
					catch
					{
						// A Substring failure, such as a reply shorter than its header, stops the
						// read with 7.
						Variables_globales.Log(StringTable.ge(617609221) + text2, false);
						return 7u;
					}
					text = text2.Trim();
				}
			}
			// Reaching max_resp leaves the loop to wait for the prompt.
			responses[(int)count] = new TimedLine(text, sinceOpen);
			count++;
			if (count == max_resp)
			{
				break;
			}
		}
		// The timeout still counts from the call's start, so if the lines used it up, the prompt
		// is checked only once before 1 is returned.
		do
		{
			text = string.Empty;
			try
			{
				text = Port.ReadExisting();
			}
			catch
			{
			}
			long ticks3 = DateTime.Now.Ticks;
			elapsed = (uint)((ticks3 - ticks) / 10000L);
			if (text.Contains(StringTable.ge(617609254)))
			{
				result = 0u;
				max_resp = count;
				return result;
			}
		}
		while (elapsed < timeout);
		result = 1u;
		max_resp = count;
		return result;
	}

	/// <summary>
	/// Joins one multi-frame reply into response.Text. ZENTEVEL interfaces send lines with a PCI byte;
	/// other interfaces send a count line followed by numbered frames. Returns 0 on success, 9 on
	/// an ZENTEVEL timeout and 7 otherwise.
	/// </summary>
	public uint ReadResponse(out TimedLine response, uint timeout, Variables_globales.Interface interfaceType)
	{
		int frameLength = 0;
		int received = 0;
		int index = 0;
		long ticks = DateTime.Now.Ticks;
		string text = string.Empty;
		string b = string.Empty;
		uint elapsed;
		response = new TimedLine(string.Empty, 0u);
		if (interfaceType == Variables_globales.Interface.GALRAZO_Usb || interfaceType == Variables_globales.Interface.GALRAZO_Bluetooth)
		{
			// Counts lines only for the log and console output.
			int lineNumber = 0;
			while (true)
			{
				text = string.Empty;
				try
				{
					text = Port.ReadLine().Trim();
				}
				catch
				{
				}
				long ticks2 = DateTime.Now.Ticks;
				elapsed = (uint)((ticks2 - ticks) / 10000L);
				if (text == string.Empty)
				{
					if (elapsed <= timeout)
					{
						continue;
					}
					// On timeout the pending input is read and discarded before 9 is returned.
					try
					{
						text = Port.ReadExisting();
					}
					catch
					{
					}
					return 9u;
				}
				Variables_globales.Log(StringTable.ge(617609326) + lineNumber.ToString() + StringTable.ge(617571137) + text, true);
				Console.WriteLine(StringTable.ge(617609295) + lineNumber.ToString() + StringTable.ge(617571137) + text);
				lineNumber++;
				char[] separator = new char[]
				{
					' '
				};
				string[] array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				// An unspaced line is always split with a 3-character header, whereas
				// ReadResponseLines asks EnteteTroisCaracteres.
				if (array.Length == 1)
				{
					try
					{
						b = text.Substring(0, 3);
						for (int pairs = (text.Length - 3) / 2, p = 0; p < pairs; p++)
						{
							b = b + StringTable.ge(617576851) + text.Substring(3 + 2 * p, 2);
						}
						b = b.Trim();
					}
					catch
					{
						Variables_globales.Log(StringTable.ge(617609221) + b, false);
						response.Text = response.Text.Trim();
						return 7u;
					}
					Variables_globales.Log(StringTable.ge(617609647) + b, true);
					array = b.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				}
				// A header field under 3 characters fails with 7; array[1] is then read as the PCI
				// byte in hex.
				if (array[0].Length < 3)
				{
					response.Text = response.Text.Trim();
					return 7u;
				}
				int pci = Variables_globales.Convert_Hexa_Decimal(array[1]);
				// The high nibble picks the frame kind: 0 carries its own length in the low
				// nibble, 16 starts a long reply and 32 continues one; any other value fails with
				// 7.
				switch (pci & 240)
				{
					case 0:
						int length = pci & 15;
						for (index = 0; index < length; index++)
						{
							response.Text = response.Text + array[2 + index] + StringTable.ge(617576851);
						}
						response.Text = response.Text.Trim();
						return 0u;
					case 16:
						// Only array[2] gives the total length; for example, a length of 20 takes
						// 6 bytes here, 7 from the next frame (13) and then 7 more from the
						// following frame, which reaches 20 and returns 0.
						frameLength = Variables_globales.Convert_Hexa_Decimal(array[2]);
						for (index = 0; index < 6; index++)
						{
							response.Text = response.Text + array[3 + index] + StringTable.ge(617576851);
						}
						received = 6;
						continue;
					case 32:
						index = 0;
						do
						{
							received++;
							response.Text = response.Text + array[2 + index] + StringTable.ge(617576851);
							index++;
						}
						while (index < 7 & !(received == frameLength));
						if (received == frameLength)
						{
							response.Text = response.Text.Trim();
							return 0u;
						}
						// The reply is not complete yet, so the outer loop reads the next frame.
						break;
					default:
						response.Text = response.Text.Trim();
						return 7u;
				}
			}
		}
		while (true)
		{
			text = string.Empty;
			try
			{
				text = Port.ReadLine();
			}
			catch
			{
			}
			long ticks3 = DateTime.Now.Ticks;
			elapsed = (uint)((ticks3 - ticks) / 10000L);
			if (text == string.Empty)
			{
				if (elapsed <= timeout)
				{
					continue;
				}
				try
				{
					text = Port.ReadExisting();
				}
				catch
				{
				}
				response.Text = text;
				return 7u;
			}
			break;
		}
		// The other interfaces first send a 4-character count line, whose middle two characters
		// give the byte count in hex.
		if (text.Length != 4)
		{
			response.Text = text;
			return 7u;
		}
		text = text.Replace('\r', ' ');
		text = text.Trim();
		int byteCount = Variables_globales.Convert_Hexa_Decimal(text.Substring(1, 2));
		// Byte counts under 7 are rejected with 7.
		if (byteCount < 7)
		{
			response.Text = text;
			return 7u;
		}
		// The first frame holds 6 bytes and later frames 7; for example, 20 bytes gives (20 - 6) /
		// 7 = 2 full frames with remainder 0, so 3 frames, while 22 bytes leaves remainder 2 and
		// needs 4.
		int fullFrames = (byteCount - 6) / 7;
		int remainder = byteCount - 6 - 7 * fullFrames;
		int frameCount = 1 + fullFrames + Convert.ToInt32(remainder > 0);
		string[] frames = new string[frameCount];
		int frameIndex = 0;
		// Raw lines are appended while reading so that a timeout returns what arrived; the text is
		// rebuilt from the frames afterwards.
		response.Text = text;
		while (true)
		{
			text = string.Empty;
			try
			{
				text = Port.ReadLine();
			}
			catch
			{
			}
			long ticks4 = DateTime.Now.Ticks;
			elapsed = (uint)((ticks4 - ticks) / 10000L);
			if (text == string.Empty)
			{
				if (elapsed <= timeout)
				{
					continue;
				}
				try
				{
					text = Port.ReadExisting();
				}
				catch
				{
				}
				response.Text += text;
				return 7u;
			}
			frames[frameIndex] = text;
			response.Text += text;
			frameIndex++;
			if (frameIndex >= frameCount)
			{
				break;
			}
		}
		response.Text = string.Empty;
		string frame = string.Empty;
		for (index = 0; index < frameCount; index++)
		{
			frame = frames[index];
			Console.WriteLine(StringTable.ge(617609600) + frame);
			frame = frame.Replace('\r', ' ');
			frame = frame.Trim();
			string prefix = frame.Substring(0, 2);
			// Each frame must start with its index as one hex digit, wrapping after F, and the
			// separator text. A missing or out-of-order frame fails the whole reply with 7.
			string expected = (index % 16).ToString("X") + StringTable.ge(617571137);
			if (prefix != expected)
			{
				Console.WriteLine(StringTable.ge(617609699));
				return 7u;
			}
			// Drops the two prefix characters and appends the rest, with no separator between
			// frames.
			response.Text += frame.Substring(2);
		}
		response.Text = response.Text.Trim();
		return 0u;
	}

	public void Flush()
	{
		// Waits half a second for late bytes, discards them and restarts the time base that
		// ReadResponseLines stamps lines against.
		Thread.Sleep(500);
		Port.ReadExisting();
		utime = DateTime.Now.Ticks;
	}
}
