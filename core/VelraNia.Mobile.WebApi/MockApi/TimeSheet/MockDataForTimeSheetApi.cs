/*
 * Builds fixed audit-log and time-sheet models from the clock events of a MockDataClockEventApi
 * created once per instance. The audit log records the first event's Start moved ten minutes
 * later, and the time sheet spans the first event's Start to the last event's End.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi.MockApi.ClockEvents;

namespace VelraNia.Mobile.WebApi.MockApi.TimeSheet
{
	internal class MockDataForTimeSheetApi
	{
		private MockDataClockEventApi _clockEventData;

		internal MockDataForTimeSheetApi()
		{
			_clockEventData = new MockDataClockEventApi();
		}

		internal AuditLogModel GetAuditLogModel()
		{
			return new AuditLogModel
			{
				AuditLogId = 1,
				Changes = new List<AuditLogChangeModel>()
				{
					new AuditLogChangeModel
					{
						AuditLogId = 1,
						PropertyName = "Start",
						OldValue = _clockEventData.ClockEventModelList.FirstOrDefault()!.Start,
						NewValue = _clockEventData.ClockEventModelList.FirstOrDefault()!.Start.AddMinutes(10)
					}
				},
				Description = "10 minutes Late",
				DateCreated = System.DateTime.Now
			};
		}

		/// <summary>
		/// The ! operators and End!.Value require a non-empty event list whose last event has an
		/// End.
		/// </summary>
		internal TimeSheetModel GetTimeSheetModel()
		{
			return new TimeSheetModel()
			{
				ClockEvents = _clockEventData.ClockEventModelList.ToList(),
				Start = _clockEventData.ClockEventModelList.FirstOrDefault()!.Start,
				End = _clockEventData.ClockEventModelList.LastOrDefault()!.End!.Value
			};
		}
	}
}
