/*
 * Persistence contract for geofences keyed by string identifier; add-or-update writes are
 * synchronous, while deletes, lookups and clearing return tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Geofencing
{
	public interface IGeofenceStore
	{
		void AddOrUpdateGeofence(GeofenceModel geofence);

		void AddOrUpdateGeofences(IEnumerable<GeofenceModel> geofences);

		Task DeleteGeofences(IEnumerable<string> keys);

		Task<GeofenceModel> GetStoredGeofence(string key);

		Task<IEnumerable<GeofenceModel>> GetStoredGeofences();

		Task ClearAllGeofences();
	}
}
