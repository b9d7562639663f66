using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Week indexes here count from 0 for the current week, the same as the ITimeSheetApi week
    /// indexes.
    /// </summary>
    public interface IScheduleEventApi
    {
        /// <summary>
        /// Retrieves the schedule for the employee specified for the week specified.
        /// </summary>
        /// <param name="employeeId">The employee identifier.</param>
        /// <param name="weekIndex">Index of the week.  If weekIndex == 0 then the current week is retrieved.  1 returns next week (unless current) etc.</param>
        /// <returns></returns>
        Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex);

        /// <summary>
        /// Retrieves the schedule for the job specified for the week specified.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="weekIndex">Index of the week.  If weekIndex == 0 then the current week is retrieved.  1 returns next week (unless current) etc.</param>
        /// <returns></returns>
        Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex);

        /// <summary>
        /// Retrieves all future schedule events for the devices owner, which includes all people working with 'what hours'. No premature enumeration is done for your convenience.
        /// </summary>
        /// <returns>IEnumerable of ScheduleEvents</returns>
        Task<IEnumerable<ScheduleEventModel>> GetScheduleAsync();

        Task<bool> CheckForChangesAsync(DateTime lastSync);

        /// <summary>
        /// Create and update both return a collection, so one post model can yield several
        /// ScheduleModel entries.
        /// </summary>
        Task<ResponsePackage<IEnumerable<ScheduleModel>>> CreateSchedule(ScheduleEventPostModel model);
        /// <summary>
        /// updateFutureOnly defaults to false when it is omitted.
        /// </summary>
        Task<ResponsePackage<IEnumerable<ScheduleModel>>> UpdateSchedule(ScheduleEventPostModel model, bool updateFutureOnly = false);
        /// <summary>
        /// sinceDays is a whole number of days, and email and push notifications are switched
        /// separately.
        /// </summary>
        Task SendScheduleChangeNotifications(int sinceDays, bool sendEmail, bool sendPushNotification);
        /// <summary>
        /// There are three delete scopes: one schedule, that schedule plus the ones after it, or a
        /// whole series. The series call takes a recurrence id, not a schedule id.
        /// </summary>
        Task DeleteSchedule(int scheduleId);
        Task DeleteFollowingSchedules(int scheduleId);
        Task DeleteScheduleSeries(int scheduleRecurrenceId);
    }
}
