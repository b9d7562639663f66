using System;

namespace VelraNia.Mobile.Models
{
	public class ClockEventTimeChangeModel
	{
		public int ActingEmployeeId { get; set; }

		/// <summary>
		/// The TimeSpan can be negative.
		/// </summary>
		public TimeSpan Delta { get; set; }

		public string TimeZoneId { get; set; }
	}
}
