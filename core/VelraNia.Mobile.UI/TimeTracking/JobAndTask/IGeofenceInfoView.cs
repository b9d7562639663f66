using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.JobAndTask
{
    /// <summary>
    /// Declares nothing beyond IView; the type alone identifies the geofence info view.
    /// </summary>
    public interface IGeofenceInfoView : IView
    {
    }
}
