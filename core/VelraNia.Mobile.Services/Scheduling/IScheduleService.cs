/*
 * Declares creating, updating, deleting and reading schedule events by week for an employee or a
 * job. Two events announce changes and deletions. Create and update return validation results that
 * wrap the affected UI models.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Services.Scheduling
{
    public interface IScheduleService
    {
        event EventHandler<ScheduleEventsChangedEventArgs> SchedulesChanged;

        event EventHandler SchedulesWereDeleted;

        Task<ValidationResults<IEnumerable<ScheduleEventUIModel>>> CreateScheduleEvent(ScheduleEditModel model);

        /// <summary>
        /// Three delete scopes exist: one schedule, that schedule and those following it, or a
        /// whole series addressed by its recurrence id; each one also takes the employee id.
        /// </summary>
        Task DeleteFollowingSchedules(int scheduleId, int employeeId);

        Task DeleteSchedule(int scheduleId, int employeeId);

        Task DeleteScheduleSeries(int scheduleRecurrenceId, int employeeId);

        /// <summary>
        /// weekIndex picks the week, and forceReload is false when omitted, as in the job variant.
        /// </summary>
        Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex, bool forceReload = false);

        Task SendScheduleChangeNotifications(int sinceDays, bool sendEmail, bool sendPushNotifications);

        /// <summary>
        /// When omitted, updateFutureOnly is false.
        /// </summary>
        Task<ValidationResults<IEnumerable<ScheduleEventUIModel>>> UpdateSchedule(ScheduleEditModel model, bool updateFutureOnly = false);

        /// <summary>
        /// This is the only synchronous member; it turns a displayed event back into an edit model.
        /// </summary>
        ScheduleEditModel ConvertFromAppModel(ScheduleEventUIModel model);
        Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex, bool forceReload = false);
    }
}
