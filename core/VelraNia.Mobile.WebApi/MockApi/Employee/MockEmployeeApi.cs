/*
 * Serves IEmployeeApi calls from MockDataForEmployeeApi. Both GetActiveAsync overloads return the
 * same four employees whatever date is passed, and the sync methods delegate to the prebuilt
 * packages.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Employee
{
    public class MockEmployeeApi : IEmployeeApi
    {
        public Task<IEnumerable<EmployeeModel>> GetActiveAsync()
        {
            return Task.FromResult(MockDataForEmployeeApi.Employees);
        }

        public Task<IEnumerable<EmployeeModel>> GetActiveAsync(DateTime since)
        {
            return Task.FromResult(MockDataForEmployeeApi.Employees);
        }

        public Task<SyncPackage<EmployeeModel>> GetCrewSyncPackageAsync(DateTime lasySync)
        {
            return Task.FromResult(MockDataForEmployeeApi.GetSyncPackageForCrew(lasySync));
        }

        public Task<EmployeeModel> GetEmployeeAsync(int employeeId)
        {
            // First throws InvalidOperationException for any id outside 1 to 4. The exception is
            // thrown before a task exists, so it surfaces at the call itself rather than at the
            // await.
            return Task.FromResult(MockDataForEmployeeApi.Employees.First(x => x.EmployeeId == employeeId));
        }

        public Task<SyncPackage<EmployeeModel>> GetEmployeeSyncPackageAsync(DateTime lastSync)
        {
            return Task.FromResult(MockDataForEmployeeApi.GetSyncPackageForEmployee(lastSync));
        }

        public Task<EmployeeModel> SaveEmailNotificationSettings(EmployeeModel employeeModel)
        {
            // The settings argument is ignored; the method always returns the employee with id 1.
            return Task.FromResult(MockDataForEmployeeApi.Employees.ElementAt(0));
        }
    }
}
