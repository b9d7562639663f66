using System.Threading.Tasks;
using VelraNia.Mobile.UI.Models;
using AuditLogModel = VelraNia.Mobile.Models.AuditLogModel;

namespace VelraNia.Mobile.Services.Timesheets
{
    /// <summary>
    /// This is the contract used to get access to a given employee's timesheet
    /// </summary>
    public interface ITimesheetService
    {
        /// <summary>
        /// Retrieves a single timesheet
        /// </summary>
        /// <param name="employeeId">The requested employee id</param>
        /// <param name="weekIndex">The reuqested week index</param>
        /// <param name="forceReload">Whether or not to go to the api to get the data or to used the cached copy if available</param>
        /// <returns>
        /// The timesheet for the given inputs. Null means there is no cached copy
        /// so some user feedback should be shown and then waits for an internet connection
        /// to connect and tries it again.
        /// </returns>
        Task<TimeSheetModel> GetTimesheet(int employeeId, int weekIndex, bool forceReload = false);

        Task<ValidationResult> CreateTimeSheet(TimesheetEditModel editModel);

        Task<ValidationResult> EditTimeSheet(TimesheetEditModel editModel);

        /// <summary>
        /// Unlike create and edit, the notes-only edit reports plain success as a bool.
        /// </summary>
        Task<bool> EditOwnTimeSheetNotes(TimesheetEditModel editModel);

        /// <summary>
        /// Deletion needs the clock event id and the employee id together.
        /// </summary>
        Task DeleteTimesheet(int clockEventId, int employeeId);

        /// <summary>
        /// The audit log is looked up by the clock event edit id, not the clock event id that
        /// deletion uses.
        /// </summary>
        Task<AuditLogModel> GetAuditLogAsync(int clockEventEditId);
    }
}
