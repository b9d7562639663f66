using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class EmployeeApi : IEmployeeApi
    {
        private const string V2_ROUTE = "api/mobile/v2/employee";
        private readonly IWebApi _api;

        #region Constructors

        public EmployeeApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<IEnumerable<EmployeeModel>> GetActiveAsync()
        {
            return _api.GetAsync<IEnumerable<EmployeeModel>>($"{V2_ROUTE}/active");
        }

        public Task<IEnumerable<EmployeeModel>> GetActiveAsync(DateTime since)
        {
            // Dates are formatted with the invariant culture so the query does not depend on
            // device settings. They are then escaped because they contain slashes, spaces and
            // colons.
            var sSince = Uri.EscapeDataString(since.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<IEnumerable<EmployeeModel>>($"{V2_ROUTE}/active?Since={sSince}");
        }

        public Task<SyncPackage<EmployeeModel>> GetEmployeeSyncPackageAsync(DateTime lastSync)
        {
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            // This throws on failure, unlike GroupApi.GetSyncPackageAsync, which returns a
            // package.
            return _api.GetAsync<SyncPackage<EmployeeModel>>($"{V2_ROUTE}/syncpackage?LastSync={sLastSync}");
        }

        public Task<EmployeeModel> SaveEmailNotificationSettings(EmployeeModel employeeModel)
        {
            // The whole model is posted, and the server's copy of the employee is returned.
            return _api.PostAsync<EmployeeModel>($"{V2_ROUTE}/notificationsettings", employeeModel);
        }

        public Task<EmployeeModel> GetEmployeeAsync(int employeeId)
        {
            return _api.GetAsync<EmployeeModel>($"{V2_ROUTE}/get/{employeeId}");
        }
    }
}
