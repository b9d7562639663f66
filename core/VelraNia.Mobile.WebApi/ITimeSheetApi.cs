using VelraNia.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// There are three GetTimeSheetAsync overloads. One int selects the current pay period, two
    /// ints select a calendar week offset, and two dates select an explicit range. So
    /// GetTimeSheetAsync(id) and GetTimeSheetAsync(id, 0) differ: one returns the pay period and
    /// the other the current calendar week.
    /// </summary>
    public interface ITimeSheetApi
    {
        /// <summary>
        /// Gets the timesheet for the logged in employee for the current pay period.
        /// </summary>
        /// <returns>A timesheet based off the current pay period from the dates and the calendar from the company</returns>
        Task<TimeSheetModel> GetTimeSheetAsync(int employeeId);

        /// <summary>
        /// Gets the time sheet for the user based on the times passed in.
        /// </summary>
        /// <param name="from">The start date/time of the timesheet</param>
        /// <param name="to">The end date/time of the timesheet</param>
        /// <returns>A timesheet from the times passed in</returns>
        Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, DateTime from, DateTime to);

        /// <summary>
        /// Gets the timesheet for the employee based on a calendar based offset index of a period.
        /// </summary>
        /// <param name="employeeId">The employee identifier.</param>
        /// <param name="weekIndex">The calendar based Index of the week. 0 returns the current week, 1 returns next week, etc..</param>
        /// <returns></returns>
        Task<TimeSheetModel> GetTimeSheetAsync(int employeeId, int weekIndex);

        Task<AuditLogModel> GetAuditLogAsync(int clockEventEditsId);
    }
}
