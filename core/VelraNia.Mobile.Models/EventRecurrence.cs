using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Recurrence of an event, given as integer Cycle and Days and an EndsOn date.
	/// </summary>
	public class EventRecurrence
	{
		public int Cycle { get; set; }

		public int Days { get; set; }

		public DateTime EndsOn { get; set; }
	}
}
