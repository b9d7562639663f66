using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Geofencing
{
	public interface IGeofenceStore
	{
		void AddOrUpdateGeofence(GeofenceModel geofence);

		void AddOrUpdateGeofences(IEnumerable<GeofenceModel> geofences);

		void DeleteGeofences(IEnumerable<string> keys);

		GeofenceModel GetStoredGeofence(string key);

		IEnumerable<GeofenceModel> GetStoredGeofences();

		void ClearAllGeofences();
	}
}
