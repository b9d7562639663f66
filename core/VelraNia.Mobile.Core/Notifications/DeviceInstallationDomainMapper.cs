/*
 * Converts device installation models to domain entities and back. The injected notification
 * registration service translates platform names in both directions and supplies the current
 * device handle. MapToEntity marks whether an installation belongs to this device; MapToModel does
 * not carry that flag back.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Notifications;

namespace VelraNia.Mobile.Core.Notifications
{
	public class DeviceInstallationDomainMapper : IDomainMapper<DeviceInstallation, DeviceInstallationModel>
	{
		readonly INotificationRegistration _notificationRegistration;

		public DeviceInstallationDomainMapper(INotificationRegistration notificationRegistration)
		{
			_notificationRegistration = notificationRegistration;
		}

		#region IDomainMapper implementation
		public DeviceInstallation MapToEntity(DeviceInstallationModel model)
		{
			// Read once per call and compared with model.Handle below to set IsUsedForThisDevice.
			var currentDeviceId = _notificationRegistration.GetDeviceHandle();
			return new DeviceInstallation
			{
				NotificationHubId = model.InstallationId,
				OSName = _notificationRegistration.GetDeviceOSName(model.Platform),
				VelraNiaDeviceId = model.Handle,
				Tags = model.Tags,
				IsUsedForThisDevice = model.Handle.Equals(currentDeviceId)
			};
		}

		public DeviceInstallationModel MapToModel(DeviceInstallation entity)
		{
			// Tags are copied into a new list, and a null entity tag list becomes an empty list,
			// so this method never hands out null tags.
			return new DeviceInstallationModel
			{
				InstallationId = entity.NotificationHubId,
				Platform = _notificationRegistration.GetDevicePlatformName(entity.OSName),
				Handle = entity.VelraNiaDeviceId,
				Tags = entity.Tags == null ? new System.Collections.Generic.List<string>() : new System.Collections.Generic.List<string>(entity.Tags)
			};
		}
		#endregion
	}
}
