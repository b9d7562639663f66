/*
 * Pull-only employee adapter that runs inside the base class's sync scope. It fetches the employee
 * sync package for the last sync date and hands it to the employee service. It returns false on
 * failure instead of throwing.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Synchronization
{
    public class EmployeeSyncAdapter : ThreadSafeDomainSyncAdapter<Mobile.Domain.Employee>
    {
        private readonly IEmployeeApi _employeeApi;
        private readonly IReportingService _reportingService;
        private readonly IEmployeeService _employeeService;

        public EmployeeSyncAdapter(
            ISyncScope<Domain.Employee> scope,
            IEmployeeApi employeeApi,
            IReportingService reportingService,
            IEmployeeService employeeService) : base(scope)
        {
            _employeeApi = employeeApi;
            _reportingService = reportingService;
            _employeeService = employeeService;
        }

        /// <summary>
        /// Push is refused: the base class throws NotSupportedException when CanPush is false.
        /// </summary>
        public override bool CanPush
        {
            get { return false; }
        }

        public override bool CanPull
        {
            get { return true; }
        }

        protected override async Task<bool> ExecutePullInScope(DateTime lastSyncDate)
        {
            try
            {
                var result = await _employeeApi.GetEmployeeSyncPackageAsync(lastSyncDate);
                // A null package counts as failure and leaves local employees unchanged.
                if (result == null) return false;

                _employeeService.SynchronizeEmployees(result);

                return true;
            }
            catch (TaskCanceledException)
            {
                // Cancellations and web errors return false without being reported; only other
                // exceptions reach the reporting service.
                return false;
            }
            catch (System.Net.WebException)
            {
                return false;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return false;
            }
        }
    }
}
