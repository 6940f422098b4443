using System;
using ObdDiagScanWpf;

/// <summary>
/// The same SerialPortClient under the method names each page of the program uses.
/// </summary>
public sealed partial class SerialPortClient
{
	/// <summary>
	/// ReadResponseLines with the lines given as ResponseLine.
	/// </summary>
	public uint Receive(out ResponseLine[] responses, ref uint max_resp, uint timeout, bool who_check_id_response)
	{
		TimedLine[] lignes;
		uint result = ReadResponseLines(out lignes, ref max_resp, timeout, who_check_id_response);
		responses = Array.ConvertAll(lignes, ligne => (ResponseLine)ligne);
		return result;
	}

	public uint Receive(out ResponseLine[] responses, ref uint max_resp, uint timeout)
	{
		return Receive(out responses, ref max_resp, timeout, false);
	}

	public uint Receive(out ResponseLine response, uint timeout, Variables_globales.Interface interfaceType)
	{
		TimedLine ligne;
		uint result = ReadResponse(out ligne, timeout, interfaceType);
		response = ligne;
		return result;
	}

	public uint Read(out ResponseLine[] responses, ref uint max_resp, uint timeout, bool who_check_id_response)
	{
		return Receive(out responses, ref max_resp, timeout, who_check_id_response);
	}

	public uint sendRequest(out ResponseLine[] responses, ref uint max_resp, uint timeout, bool who_check_id_response)
	{
		return Receive(out responses, ref max_resp, timeout, who_check_id_response);
	}

	public uint Read_Data(out TimedLine response, uint timeout, Variables_globales.Interface interfaceType)
	{
		return ReadResponse(out response, timeout, interfaceType);
	}

	public uint ReceiveTimedLine(out TimedLine response, uint timeout, Variables_globales.Interface interfaceType)
	{
		return ReadResponse(out response, timeout, interfaceType);
	}

	public void SendCommand(string a)
	{
		Send(a);
	}

	public void sendCommand(string a)
	{
		Send(a);
	}

	public void Send_Data(string a)
	{
		Send(a);
	}

	/// <summary>
	/// The text already ends with its carriage return, which Send would add a second time.
	/// </summary>
	public void TransmitString(string a)
	{
		Send(a.TrimEnd('\r'));
	}

	public void SendFrame(string a)
	{
		Send(a);
	}

	public void ENVOYER_REQUESTE(string a)
	{
		Send(a);
	}

	public string GetErrorText(uint a)
	{
		return GetStatusText(a);
	}

	public string ReceiveString()
	{
		return ReadAvailable();
	}

	public string Read_VIN()
	{
		return ReadAvailable();
	}

	/// <summary>
	/// Between two exchanges the pages clear what the adapter sent, under these names.
	/// </summary>
	public void ClearBuffer()
	{
		Flush();
	}

	public void Reset()
	{
		Flush();
	}

	public void Close_Connection()
	{
		Flush();
	}

	public void StopMonitoring()
	{
		Flush();
	}

	public void UsbErrorCANbccDeinit()
	{
		Flush();
	}

	public void CloseDevice()
	{
		Flush();
	}

	public void openConnection(string port_name, int baud_rate)
	{
		Open(port_name, baud_rate);
	}

	/// <summary>
	/// Opens again the port last opened, when it was closed.
	/// </summary>
	public void Open_port()
	{
		if (!Port.IsOpen)
		{
			Port.Open();
			utime = DateTime.Now.Ticks;
		}
	}

	public void DisposeAllCommPorts()
	{
		Close();
	}
}
