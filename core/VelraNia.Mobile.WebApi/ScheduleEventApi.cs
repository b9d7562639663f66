using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class ScheduleEventApi : IScheduleEventApi
    {
        private const string V2_ROUTE = "api/mobile/v2/schedule";
        private readonly IWebApi _api;

        #region Constructors

        public ScheduleEventApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex)
        {
            return _api.GetAsync<ScheduleEventWeekModel>($"{V2_ROUTE}/employee/{employeeId}?WeekIndex={weekIndex}");
        }

        public Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex)
        {
            return _api.GetAsync<ScheduleEventWeekModel>($"{V2_ROUTE}/job/{jobId}?WeekIndex={weekIndex}");
        }

        public Task<IEnumerable<ScheduleEventModel>> GetScheduleAsync()
        {
            return _api.GetAsync<IEnumerable<ScheduleEventModel>>($"{V2_ROUTE}/get");
        }

        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            // Invariant culture keeps the date format independent of the device locale; escaping
            // covers the slashes, spaces and colons.
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<bool>($"{V2_ROUTE}/checkforchanges?LastSync={sLastSync}");
        }

        public Task<ResponsePackage<IEnumerable<ScheduleModel>>> CreateSchedule(ScheduleEventPostModel model)
        {
            return _api.Post<IEnumerable<ScheduleModel>>($"{V2_ROUTE}/create", model);
        }

        public Task<ResponsePackage<IEnumerable<ScheduleModel>>> UpdateSchedule(ScheduleEventPostModel model, bool updateFutureOnly = false)
        {
            // UpdateFutureOnly is always sent, as "False" when not given.
            return _api.Put<IEnumerable<ScheduleModel>>($"{V2_ROUTE}/update?UpdateFutureOnly={updateFutureOnly}", model);
        }

        public Task SendScheduleChangeNotifications(int sinceDays, bool sendEmail, bool sendPushNotification)
        {
            // The options travel in the query with no body, and the caller gets no status or
            // result back.
            return _api.PostAsync($"{V2_ROUTE}/notifications?SinceDays={sinceDays}&SendEmail={sendEmail}&SendPushNotification={sendPushNotification}", null);
        }

        public Task DeleteSchedule(int scheduleId)
        {
            // Three delete routes: one schedule, that schedule and the ones after it, or a whole
            // series by its recurrence id, which is not a schedule id.
            return _api.DeleteAsync($"{V2_ROUTE}/delete/{scheduleId}");
        }

        public Task DeleteFollowingSchedules(int scheduleId)
        {
            return _api.DeleteAsync($"{V2_ROUTE}/delete/{scheduleId}/following");
        }

        public Task DeleteScheduleSeries(int scheduleRecurrenceId)
        {
            return _api.DeleteAsync($"{V2_ROUTE}/delete/series/{scheduleRecurrenceId}");
        }
    }
}
