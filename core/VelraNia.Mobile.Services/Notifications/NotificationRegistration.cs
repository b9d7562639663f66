using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Services.Notifications
{
	/// <summary>
	/// Registers this device's push handle with the server (an Azure notification hub installation).
	/// </summary>
	public class NotificationRegistration : INotificationRegistration
	{
		const string DeviceHandleKey = "push_device_handle";
		const string InstallationIdKey = "push_installation_id";
		const string RegistrationDateKey = "push_registration_date";
		const string AndroidPlatform = "fcm";
		const string IosPlatform = "apns";
		// Notification hub installations expire when they are not renewed within 90 days
		static readonly TimeSpan RegistrationLifetime = TimeSpan.FromDays(60);

		readonly PlatformInfo _platformInfo;
		readonly IKeyValueStore _keyValueStore;
		readonly IRegistrationApi _registrationApi;
		readonly IReportingService _reportingService;

		public NotificationRegistration(PlatformInfo platformInfo, IKeyValueStore keyValueStore, IRegistrationApi registrationApi, IReportingService reportingService)
		{
			_platformInfo = platformInfo;
			_keyValueStore = keyValueStore;
			_registrationApi = registrationApi;
			_reportingService = reportingService;
		}

		public async Task<HttpStatusCode> InstallAsync(string handle, List<string> tags)
		{
			// The installation id is created once and saved before the call, so retries and later
			// renewals reuse the same installation.
			var installationId = _keyValueStore.GetString(InstallationIdKey);
			if (string.IsNullOrEmpty(installationId))
			{
				installationId = Guid.NewGuid().ToString();
				_keyValueStore.Set(InstallationIdKey, installationId);
			}

			try
			{
				var status = await _registrationApi.UpdateDeviceInstallationAsync(new DeviceInstallationModel
				{
					InstallationId = installationId,
					Platform = GetDevicePlatformName(_platformInfo.OS),
					Handle = handle,
					Tags = tags
				});

				// Only an OK response renews the registration date. Any other status leaves the
				// earlier date, so expiry is still judged from the last success.
				if (status == HttpStatusCode.OK)
				{
					_keyValueStore.Set(RegistrationDateKey, DateTime.UtcNow);
				}
				return status;
			}
			catch (Exception ex)
			{
				_reportingService.HandledException(ex, nameof(NotificationRegistration));
				// Failures are reported and returned as a 500 status instead of being thrown.
				return HttpStatusCode.InternalServerError;
			}
		}

		public async Task<bool> UnInstallAsync()
		{
			var installationId = _keyValueStore.GetString(InstallationIdKey);
			// Nothing was ever installed, so there is nothing to remove.
			if (string.IsNullOrEmpty(installationId))
			{
				return true;
			}

			try
			{
				var status = await _registrationApi.DeleteDeviceInstallationAsync(installationId);
				// The date is cleared whatever the status, so the next expiry check reports
				// expired. The installation id is kept for reuse.
				_keyValueStore.Remove(RegistrationDateKey);
				return status == HttpStatusCode.OK;
			}
			catch (Exception ex)
			{
				_reportingService.HandledException(ex, nameof(NotificationRegistration));
				return false;
			}
		}

		public void StoreDeviceHandle(string handle, out bool isNewHandle)
		{
			// Plain string comparison, so storing the same handle twice reports it as not new.
			isNewHandle = handle != GetDeviceHandle();
			if (isNewHandle)
			{
				_keyValueStore.Set(DeviceHandleKey, handle);
			}
		}

		public string GetDeviceHandle()
		{
			return _keyValueStore.GetString(DeviceHandleKey);
		}

		public bool IsAzureRegistrationExpired()
		{
			var registered = _keyValueStore.GetDateTime(RegistrationDateKey);
			// A default date counts as never registered. Example: a registration 61 days ago
			// exceeds the 60-day lifetime and reads as expired.
			return registered == default(DateTime) || DateTime.UtcNow - registered > RegistrationLifetime;
		}

		public string GetDeviceOSName(string platform)
		{
			// Any value other than the iOS platform name, including null, maps to Android.
			return platform == IosPlatform ? "iOS" : "Android";
		}

		public string GetDevicePlatformName(string osName)
		{
			// The match on "iOS" ignores case, and any other OS name is treated as Android.
			return string.Equals(osName, "iOS", StringComparison.OrdinalIgnoreCase) ? IosPlatform : AndroidPlatform;
		}
	}
}
