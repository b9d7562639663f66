/*
 * Implements ITimeSheetApi with already completed tasks from a single MockDataForTimeSheetApi, so
 * no request is made. Every overload ignores its arguments: employee id, date range and week index
 * leave the result unchanged. Each call builds a new TimeSheetModel from the same clock-event
 * data.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.TimeSheet
{
	public class MockTimeSheetApi : ITimeSheetApi
	{
		private MockDataForTimeSheetApi _mockDataForTimeSheetApi = new MockDataForTimeSheetApi();

		/// <summary>
		/// clockEventEditsId is ignored, so every id gets the same audit log.
		/// </summary>
		public Task<AuditLogModel> GetAuditLogAsync(int clockEventEditsId)
		{
			return Task.FromResult(_mockDataForTimeSheetApi.GetAuditLogModel());
		}

		public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId)
		{
			return Task.FromResult(_mockDataForTimeSheetApi.GetTimeSheetModel());
		}

		public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, DateTime from, DateTime to)
		{
			return Task.FromResult(_mockDataForTimeSheetApi.GetTimeSheetModel());
		}

		public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, int weekIndex)
		{
			return Task.FromResult(_mockDataForTimeSheetApi.GetTimeSheetModel());
		}
	}
}
