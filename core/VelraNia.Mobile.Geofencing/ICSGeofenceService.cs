/*
 * Defines the geofence service contract reached through CSGeofenceManager.Service. It covers
 * starting and shutting down, and adding, removing, listing and refreshing fences, each returning
 * a CSGeofenceActionStatus. It also raises events for bound crossings and errors, and ActionType
 * tags which operation a status reports.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Geofencing
{
	public interface ICSGeofenceService
	{
		bool IsInitialized { get; }

		Task<bool> StartServices();

		Task<bool> ShutdownServices();

		Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel options);

		Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> options);

		/// <summary>
		/// The params array lets callers pass one or more keys directly or as an array.
		/// </summary>
		Task<CSGeofenceActionStatus> RemoveGeofencesAsync(params string[] key);

		Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync();

		Task<IEnumerable<GeofenceModel>> GetCurrentGeofences();

		Task<CSGeofenceActionStatus> RefreshAsync();

		event GeofenceBoundsCrossedEventHandler OnBoundsCrossed;

		event GeofenceErrorEventHandler OnErrorOccurred;
	}

	public delegate void GeofenceErrorEventHandler(object sender, GeofenceErrorEventArgs args);

	public delegate void GeofenceBoundsCrossedEventHandler(object sender, GeofenceBoundsCrossedEventArgs args);

	public enum ActionType
	{
		Create,
		Remove,
		Refresh,
		Unknown
	}
}
