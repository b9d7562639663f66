using System;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class TimeSheetApi : ITimeSheetApi
    {
        private const string V2_ROUTE = "api/mobile/v2/timesheet";
        private readonly IWebApi _api;

        #region Constructors

        public TimeSheetApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        /// <summary>
        /// Three overloads share one path: this one adds no query, the others add From and To or
        /// WeekIndex.
        /// </summary>
        public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId)
        {
            return _api.GetAsync<TimeSheetModel>($"{V2_ROUTE}/get/{employeeId}");
        }

        public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, DateTime from, DateTime to)
        {
            // Both bounds are invariant-formatted and escaped, so the query does not depend on the
            // device locale.
            var sFrom = Uri.EscapeDataString(from.ToString(CultureInfo.InvariantCulture));
            var sTo = Uri.EscapeDataString(to.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<TimeSheetModel>($"{V2_ROUTE}/get/{employeeId}?From={sFrom}&To={sTo}");
        }

        public Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, int weekIndex)
        {
            return _api.GetAsync<TimeSheetModel>($"{V2_ROUTE}/get/{employeeId}?WeekIndex={weekIndex}");
        }

        public Task<AuditLogModel> GetAuditLogAsync(int clockEventEditsId)
        {
            return _api.GetAsync<AuditLogModel>($"{V2_ROUTE}/auditlog/{clockEventEditsId}");
        }
    }
}
