/*
 * Serves timesheet and audit-log data from an in-memory fixture instead of the web API. Each
 * MockTimeSheetApi creates a MockDataForTimeSheetApi, which in turn creates a
 * MockDataForClockEventApi whose ClockEventModelList supplies the times. Both results are derived
 * from that list on each call. The employee, week and edit-id arguments are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockTimeSheetApi : ITimeSheetApi
    {
        #region Private properties

        /// <summary>
        /// Each mock instance gets its own data holder, created along with the instance.
        /// </summary>
        private readonly MockDataForTimeSheetApi _mockDataForTimeSheetApi = new MockDataForTimeSheetApi();

        #endregion

        #region GetTimeSheet method 

        public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, int weekIndex)
        {
            return Task.FromResult(_mockDataForTimeSheetApi.GetTimeSheetModel());
        }

        #endregion

        #region GetAuditLogAsync method

        public Task<AuditLogModel> GetAuditLogAsync(int clockEventEditsId)
        {
            return Task.FromResult(_mockDataForTimeSheetApi.GetAuditLogModel());
        }

        #endregion
    }

    internal class MockDataForTimeSheetApi
    {
        #region Private properties

        private readonly MockDataForClockEventApi _clockEventData;

        #endregion

        #region Constructor
        internal MockDataForTimeSheetApi()
        {
            _clockEventData = new MockDataForClockEventApi();
        }

        #endregion

        #region GetAuditLog method

        internal AuditLogModel GetAuditLogModel()
        {
            // The old value is the first clock event's Start. If the list is empty or its first
            // entry is null, the current UTC time is used instead. The new value adds 10 minutes,
            // matching the "10 minutes Late" description.
            var start = _clockEventData.ClockEventModelList.FirstOrDefault()?.Start ?? System.DateTime.UtcNow;

            return new AuditLogModel
            {
                AuditLogId = 1,
                Changes = new List<AuditLogChangeModel>
                {
                    new AuditLogChangeModel
                    {
                        AuditLogId = 1,
                        PropertyName = "Start",
                        OldValue = start,
                        NewValue = start.AddMinutes(10),
                    },
                },
                Description = "10 minutes Late",
                DateCreated = System.DateTime.UtcNow,
            };
        }

        #endregion

        #region GetTimeSheetModel model

        internal TimeSheetModel GetTimeSheetModel()
        {
            // Start comes from the first clock event and End from the last, so the span is only
            // meaningful if the list is ordered by time. With an empty list, both read the current
            // UTC time separately and can differ slightly.
            var start = _clockEventData.ClockEventModelList.FirstOrDefault()?.Start ?? System.DateTime.UtcNow;
            var end = _clockEventData.ClockEventModelList.LastOrDefault()?.End ?? System.DateTime.UtcNow;

            return new TimeSheetModel
            {
                ClockEvents = _clockEventData.ClockEventModelList.ToList(),
                Start = start,
                End = end
            };
        }

        #endregion
    }
}
