/*
 * Groups one week's schedules and time-off requests between WeekStart and WeekEnd, with an
 * optional total of scheduled hours.
 */
using VelraNia.Shared.Models;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class ScheduleEventWeekModel
	{
		public DateTimeOffset WeekStart { get; set; }

		public DateTimeOffset WeekEnd { get; set; }

        public decimal? ScheduledHours { get; set; }

		public IEnumerable<ScheduleModel> Schedules { get; set; }

		public IEnumerable<TimeOffRequestModel> TimeOffRequests { get; set; }
	}
}
