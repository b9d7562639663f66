/*
 * Stores one day's low and high forecast as a row with an auto-incremented key.
 */
using System;

namespace VelraNia.Mobile.Domain
{
	public class DailyForecastData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public DateTime Date { get; set; }
		public double Low { get; set; }
		public double High { get; set; }
	}
}
