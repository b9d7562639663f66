using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Registration
{
    public class MockRegistrationApi : IRegistrationApi
    {
        public Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel)
        {
            return Task.FromResult(HttpStatusCode.OK);
        }

        public Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id)
        {
            return Task.FromResult(HttpStatusCode.OK);
        }

        public Task<DateTime> GetServerUtcTimeAsync()
        {
            return Task.FromResult(DateTime.UtcNow);
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee()
        {
            return Task.FromResult(Enumerable.Empty<DeviceInstallationModel>());
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany()
        {
            return Task.FromResult(Enumerable.Empty<DeviceInstallationModel>());
        }
    }
}
