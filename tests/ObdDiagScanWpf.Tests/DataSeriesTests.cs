/*
 * Checks that DataSeries.AddPoint accepts only times after the last one, and refuses the others
 * without changing the stored points.
 */
using Xunit;

public class DataSeriesTests
{
	[Fact]
	public void A_point_at_or_before_the_last_time_is_refused_and_the_lists_stay_the_same_length()
	{
		DataSeries serie = new DataSeries("Regime", "tr/min");
		Assert.True(serie.AddPoint(1.0, 800.0));
		Assert.True(serie.AddPoint(2.0, 850.0));

		// 2.0 equals the last time, so it is refused just like an earlier one.
		Assert.False(serie.AddPoint(2.0, 900.0));
		Assert.False(serie.AddPoint(1.5, 900.0));

		Assert.Equal(2, serie.Count());
		Assert.Equal(new[] { 1.0, 2.0 }, serie.GetTimes());
		Assert.Equal(new[] { 800.0, 850.0 }, serie.GetValues());
	}
}
