/*
 * One time sheet span from Start to End, with int minute totals for each category, its clock
 * events and its time-off requests.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class TimeSheetModel
	{
		public DateTimeOffset Start { get; set; }

		public DateTimeOffset End { get; set; }

		public int TotalMinutesBillable { get; set; }

		public int TotalMinutesBreak { get; set; }

		public int TotalMinutesRegular { get; set; }

		public int TotalMinutesOvertime { get; set; }

		public int TotalMinutesDoubletime { get; set; }

		public int TotalMinutesTimeOff { get; set; }

		public List<ClockEventModel> ClockEvents { get; set; }

		/// <summary>
		/// Named in full, so this list holds VelraNia.Shared.Models.TimeOffRequestModel.
		/// </summary>
		public List<VelraNia.Shared.Models.TimeOffRequestModel> TimeOffRequests { get; set; }
	}
}
