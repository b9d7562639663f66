/*
 * One day of a time-off request: a start, an end and a minute count, each stored separately.
 */
using System;

namespace VelraNia.Mobile.Models
{
	public class TimeOffRequestDayModel
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public double Minutes { get; set; }
	}
}
