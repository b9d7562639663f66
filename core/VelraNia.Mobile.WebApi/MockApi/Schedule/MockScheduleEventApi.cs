/*
 * Implements the schedule event API without network calls, answering each method with fixed data
 * from MockDataForScheduleApi or an already completed task. All arguments are ignored. Delete and
 * notification calls do nothing, the change check reports none, and create and update return the
 * same stored schedule list.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Schedule
{
    public class MockScheduleApi : IScheduleEventApi
    {
        /// <summary>
        /// Always returns false, so a sync loop that calls this never sees pending changes,
        /// whatever lastSync is.
        /// </summary>
        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            return Task.FromResult(false);
        }

        public Task<ResponsePackage<IEnumerable<ScheduleModel>>> CreateSchedule(ScheduleEventPostModel model)
        {
            return Task.FromResult(MockDataForScheduleApi.GetSchedule());
        }

        public Task DeleteFollowingSchedules(int scheduleId)
        {
            return Task.CompletedTask;
        }

        public Task DeleteSchedule(int scheduleId)
        {
            return Task.CompletedTask;
        }

        public Task DeleteScheduleSeries(int scheduleRecurrenceId)
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<ScheduleEventModel>> GetScheduleAsync()
        {
            return Task.FromResult(MockDataForScheduleApi.GetScheduleList());
        }

        /// <summary>
        /// Employee and job week queries share one week model, so paging by weekIndex returns
        /// identical data.
        /// </summary>
        public Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex)
        {
            return Task.FromResult(MockDataForScheduleApi.GetScheduleWeekModel());

        }

        public Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex)
        {
            return Task.FromResult(MockDataForScheduleApi.GetScheduleWeekModel());
        }

        public Task SendScheduleChangeNotifications(int sinceDays, bool sendEmail, bool sendPushNotification)
        {
            return Task.CompletedTask;
        }

        public Task<ResponsePackage<IEnumerable<ScheduleModel>>> UpdateSchedule(ScheduleEventPostModel model, bool updateFutureOnly = false)
        {
            return Task.FromResult(MockDataForScheduleApi.GetSchedule());
        }
    }
}
