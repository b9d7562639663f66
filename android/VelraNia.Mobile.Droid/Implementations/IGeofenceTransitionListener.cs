using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Locations;
using VelraNia.Mobile.Geofencing;

namespace VelraNia.Mobile.Droid.Implementations
{
    /// <summary>
    ///     What GeofenceTransitionIntentService hands the geofence events to.
    /// </summary>
    public interface IGeofenceTransitionListener
    {
        /// <summary>
        /// All identifiers from one event arrive together with the single transition type they
        /// share.
        /// </summary>
        Task OnTransition(IEnumerable<string> geofenceIdentifierList, CSTransitionType transitionType);

        Task OnLocationChanged(Location location);

        void OnError(GeofenceException error);
    }
}
