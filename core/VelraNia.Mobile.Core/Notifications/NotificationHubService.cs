/*
 * Wraps the registration web API for listing notification devices and sending test pushes, turning
 * returned device models into domain entities through the injected mapper. Every method first
 * checks internet reachability and, when offline, returns an empty sequence or false without
 * calling the API. Online calls go through one semaphore shared by all methods, so only one API
 * request from this instance runs at a time. The semaphore is released in a finally block even
 * when the call throws.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Notifications;
using VelraNia.Mobile.WebApi;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Notifications
{
	public class NotificationHubService : INotificationHubService
	{
		readonly IRegistrationApi _registrationApi;
		readonly IDomainMapper<DeviceInstallation, DeviceInstallationModel> _deviceInstallationDomainMapper;
		readonly INetworkStatus _networkStatus;
		/// <summary>
		/// Created with an initial count and maximum of one, so it acts as a mutual-exclusion lock
		/// across every method of this service.
		/// </summary>
		readonly SemaphoreSlim _regisrationApiSemaphore;

		public NotificationHubService(IRegistrationApi registrationApi, IDomainMapper<DeviceInstallation, DeviceInstallationModel> deviceInstallationDomainMapper, INetworkStatus networkStatus)
		{
			_registrationApi = registrationApi;
			_regisrationApiSemaphore = new SemaphoreSlim(1, 1);
			_deviceInstallationDomainMapper = deviceInstallationDomainMapper;
			_networkStatus = networkStatus;
		}

		#region INotificationHubService
		public async Task<IEnumerable<DeviceInstallation>> GetDevicesForEmployee()
		{
			var returnValue = Enumerable.Empty<DeviceInstallation>();
			// The offline check sits before the try, so an offline call never waits on or releases
			// the semaphore.
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.GetDevicesForEmployee();
				// A null or empty response leaves the empty sequence in place. Select is deferred:
				// MapToEntity runs each time the caller enumerates the result, which happens after
				// the semaphore has been released.
				if (!webModelResponse.IsNullOrEmpty())
					returnValue = webModelResponse.Select(m => _deviceInstallationDomainMapper.MapToEntity(m));
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		/// <summary>
		/// Same shape as GetDevicesForEmployee, but fetches the company-wide device list instead.
		/// </summary>
		public async Task<IEnumerable<DeviceInstallation>> GetDevicesForCompany()
		{
			var returnValue = Enumerable.Empty<DeviceInstallation>();
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.GetDevicesForCompany();
				if (!webModelResponse.IsNullOrEmpty())
					returnValue = webModelResponse.Select(m => _deviceInstallationDomainMapper.MapToEntity(m));
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		/// <summary>
		/// Success depends on the status the API returns, not on a payload.
		/// </summary>
		public async Task<bool> SendTestNotification(int employeeId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestNotification(employeeId);
				// True only when the returned status equals HttpStatusCode.OK; any other status,
				// such as NoContent, yields false.
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		public async Task<bool> SendTestSync(int companyId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;

			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestSync(companyId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}

			return returnValue;
		}

		/// <summary>
		/// Each remaining test method follows the same pattern. Offline returns false. Otherwise
		/// the call runs under the shared semaphore and counts as success only when its result
		/// equals HttpStatusCode.OK.
		/// </summary>
		public async Task<bool> SendTestClockEventUpdateAsync(int employeeId, int clockEventId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestClockEventUpdateAsync(employeeId, clockEventId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		public async Task<bool> SendTestCompanyClockEventAsync(int companyId, int employeeId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestCompanyClockEventAsync(companyId, employeeId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		public async Task<bool> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestNewNotificationsAsync(employeeId, commentId, parentJobId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		public async Task<bool> SendTestCommentMutatedAsync(int employeeId, int parentJobId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestCommentMutatedAsync(employeeId, parentJobId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		public async Task<bool> SendTestMobileAppSyncAsync(int employeeId, int jobId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestMobileAppSyncAsync(employeeId, jobId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}

		/// <summary>
		/// Like the other test senders, an exception from the API call propagates to the caller
		/// after the semaphore release.
		/// </summary>
		public async Task<bool> SendTestLogoutAsync(int employeeId)
		{
			var returnValue = false;
			if (!_networkStatus.GetInternetReachability())
				return returnValue;
			try
			{
				await _regisrationApiSemaphore.WaitAsync();
				var webModelResponse = await _registrationApi.SendTestLogoutAsync(employeeId);
				returnValue = webModelResponse.Equals(HttpStatusCode.OK);
			}
			finally
			{
				_regisrationApiSemaphore.ReleaseSafe();
			}
			return returnValue;
		}
		#endregion
	}
}
