/*
 * Stores a labeled time series as two parallel lists that AddPoint keeps equal in length and
 * strictly increasing in time.
 */
using System.Collections.Generic;

internal sealed class DataSeries
{
	private List<double> values;

	private List<double> times;

	public double RefreshRate = 60.0;

	private string label = StringTable.ge(617546758);

	private string unit = StringTable.ge(617546864);

	public DataSeries(string label, string unit)
	{
		this.label = label;
		this.unit = unit;
		values = new List<double>();
		times = new List<double>();
	}

	public int Count()
	{
		return times.Count;
	}

	public string GetLabel()
	{
		return label;
	}

	public string GetUnit()
	{
		return unit;
	}

	public List<double> GetValues()
	{
		return values;
	}

	public List<double> GetTimes()
	{
		return times;
	}

	/// <summary>
	/// A time equal to or before the last stored one is refused with false; for example, after 2.0,
	/// adding 2.0 stores nothing.
	/// </summary>
	public bool AddPoint(double time, double value)
	{
		if (GetTimes().Count != 0 && time <= times[times.Count - 1])
		{
			return false;
		}
		times.Add(time);
		values.Add(value);
		return true;
	}
}
