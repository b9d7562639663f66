/*
 * Stores one forecast entry (temperature, icon, summary and time) as a row with an
 * auto-incremented key.
 */
using System;

namespace VelraNia.Mobile.Domain
{
	public class HourlyForecastData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public double Temp { get; set; }
		public string Icon { get; set; }
		public string Summary { get; set; }
		public DateTime Date { get; set; }
	}
}
