/// <summary>
/// Holds a host, port and path as strings that are fixed at construction, because every setter is
/// private; no value is checked or parsed.
/// </summary>
public sealed class ConnectionInfo
{
	private string host;

	private string port;

	private string path;

	public ConnectionInfo(string host, string port, string path)
	{
		SetHost(host);
		SetPort(port);
		SetPath(path);
	}

	public string GetHost()
	{
		return this.host;
	}

	private void SetHost(string value)
	{
		host = value;
	}

	public string GetPort()
	{
		return this.port;
	}

	private void SetPort(string value)
	{
		port = value;
	}

	public string GetPath()
	{
		return this.path;
	}

	private void SetPath(string value)
	{
		path = value;
	}
}
