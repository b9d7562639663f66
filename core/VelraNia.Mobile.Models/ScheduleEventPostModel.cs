/*
 * Describes a scheduled event to save for the employees in EmployeeIds, with an optional task and
 * an optional recurrence.
 */
using System;

namespace VelraNia.Mobile.Models
{
	public class ScheduleEventPostModel
	{
		public int ScheduleEventId { get; set; }

		public int? ScheduleEventRecurrenceId { get; set; }

		public int JobId { get; set; }

		public int? TaskId { get; set; }

		public string Notes { get; set; }

		public bool IsAllDay { get; set; }

		public DateTimeOffset Start { get; set; }

		public DateTimeOffset End { get; set; }

		public int[] EmployeeIds { get; set; }

		/// <summary>
		/// True exactly when Recurrence is set; it is never stored on its own.
		/// </summary>
		public bool DoesRepeat
		{
			get { return Recurrence != null; }
		}

		public EventRecurrence Recurrence { get; set; }
	}
}
