/*
 * Implements IEmployeeApi over the shared MockDataForEmployeeApi list and wraps each result in an
 * already-completed task.
 */
using VelraNia.Mobile.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
	public class MockEmployeeApi : IEmployeeApi
	{
		/// <summary>
		/// since is ignored, and all four employees come back.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<EmployeeModel>> GetActiveAsync(DateTime since)
		{
			return Task.FromResult(MockDataForEmployeeApi.EmployeeList.AsEnumerable());
		}

		public Task<EmployeeModel> GetEmployeeAsync(int employeeId)
		{
			// First throws when no employee has the id, for example 5, and it throws before any
			// Task exists, so the error surfaces at the call rather than at await.
			return Task.FromResult(MockDataForEmployeeApi.EmployeeList.First(p => p.EmployeeId == employeeId));
		}

		public Task<SyncPackage<EmployeeModel>> GetEmployeeSyncPackageAsync(DateTime lastSync)
		{
			return Task.FromResult(MockDataForEmployeeApi.GetSyncPackageForEmployee(lastSync));
		}

		public Task<EmployeeModel> SaveEmailNotificationSettings(EmployeeModel employeeModel)
		{
			// Returns employee 1 whatever model is passed, and nothing is saved.
			return Task.FromResult(MockDataForEmployeeApi.EmployeeList.ElementAt(0));
		}
	}
}
