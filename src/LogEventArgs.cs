/*
 * Carries one log message as event data; ToString returns it unchanged.
 */
using System;

public sealed class LogEventArgs : EventArgs
{
	private string message;

	public LogEventArgs(string message)
	{
		this.message = message;
	}

	public override string ToString()
	{
		return this.message;
	}
}
