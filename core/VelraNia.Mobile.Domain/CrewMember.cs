/*
 * Extends Employee with per-member clock-in, break and selection state, all held as plain settable
 * properties.
 */
using System;

namespace VelraNia.Mobile.Domain
{
	public class CrewMember : Employee
	{
		public string Elapsed { get; set; }
		public bool IsClockedIn { get; set; }
		public bool IsSelected { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime BreakStartTime { get; set; }
		public bool IsOnBreak { get; set; }
		public String CurrentJobAndTaskName { get; set; }	

		/// <summary>
		/// Set to zero, which is the same value a TimeSpan has by default.
		/// </summary>
		public TimeSpan BreaksDuration { get; set; } = TimeSpan.Zero;
		
		public CrewMember()
		{
		
		}
	}
}
