using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class RegistrationApi : IRegistrationApi
    {
        private const string V2_ROUTE = "api/mobile/v2/registration";
        private readonly IWebApi _api;

        #region Constructors

        public RegistrationApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public async Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel)
        {
            return (await _api.PutAsync($"{V2_ROUTE}/installation", deviceModel)).StatusCode;
        }

        public async Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id)
        {
            return (await _api.DeleteAsync($"{V2_ROUTE}/installation/{Uri.EscapeDataString(id)}")).StatusCode;
        }

        public Task<DateTime> GetServerUtcTimeAsync()
        {
            return Task.FromResult(DateTime.UtcNow);
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee()
        {
            return _api.GetAsync<IEnumerable<DeviceInstallationModel>>($"{V2_ROUTE}/devices/employee");
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany()
        {
            return _api.GetAsync<IEnumerable<DeviceInstallationModel>>($"{V2_ROUTE}/devices/company");
        }
    }
}
