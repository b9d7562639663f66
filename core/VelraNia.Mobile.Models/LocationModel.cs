using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// One captured location for a clock event and employee, with decimal coordinates and an
	/// optional time zone.
	/// </summary>
	public class LocationModel
	{
		public int ClockEventId { get; set; }

		public int EmployeeId { get; set; }

		public decimal Latitude { get; set; }

		public decimal Longitude { get; set; }

		public decimal Accuracy { get; set; }

		public DateTime TimeStamp { get; set; }

		public TimeSpan? TimeZoneOffset { get; set; }

		public string TimeZoneId { get; set; }
	}
}
