/*
 * Only attaches the given geofence info view, adding no state, subscriptions or behavior.
 */
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.TimeTracking.JobAndTask
{
    public class GeofenceInfoViewDriver : ViewDriver<IGeofenceInfoView>
    {
        public GeofenceInfoViewDriver(IGeofenceInfoView view)
        {
            SetView(view);
        }
    }
}
