using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Employee lookups. GetActiveAsync returns bare collections, while GetEmployeeSyncPackageAsync
    /// wraps changes in a SyncPackage scoped to coworkers, shared jobs and direct reports.
    /// GetEmployeeAsync and SaveEmailNotificationSettings return a single EmployeeModel that may be
    /// null, so callers check it before use.
    /// </summary>
    public interface IEmployeeApi
    {
        /// <summary>
        /// Gets all active employees.
        /// </summary>
        /// <returns>A collection of active employees</returns>
        Task<IEnumerable<EmployeeModel>> GetActiveAsync();

        /// <summary>
        /// Gets all employees that have changed since the 'since' date.
        /// </summary>
        /// <param name="since">The date to use to determine what employees have changed.</param>
        /// <returns>A collection of active employees</returns>
        Task<IEnumerable<EmployeeModel>> GetActiveAsync(DateTime since);

        /// <summary>
        /// Gets the employee sync package with the following updates: 
        /// 1. Everyone you work with changes since lastSync
        /// 2. Anyone you share a job with changes since lastSync
        /// 3. Any of your direct reports direct changes since lastSync
        /// This will be more efficient and useful in the long run as we keep working on the mobile app
        /// </summary>
        /// <param name="lastSync"></param>
        /// <returns></returns>
        Task<SyncPackage<EmployeeModel>> GetEmployeeSyncPackageAsync(DateTime lastSync);

        /// <summary>
        /// Save the notification settings from the mobile for the logged in employee.
        /// </summary>
        /// <param name="employeeModel">Contains the settings and the employee id to save</param>
        /// <returns>Employee object updated with the settings or null if an error occurred</returns>
        Task<EmployeeModel> SaveEmailNotificationSettings(EmployeeModel employeeModel);

        /// <summary>
        /// Retrieves an employee with all the details for the supplied EmployeeId
        /// </summary>
        /// <param name="employeeId">The Id of the employee</param>
        /// <returns>EmployeeModel with the corresponding details or null if the employee does not exist</returns>
        Task<EmployeeModel> GetEmployeeAsync(int employeeId);
    }
}
