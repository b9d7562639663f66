/*
 * Background service that receives location and geofence intents and forwards them to a single
 * static listener. A location update is reduced to its most accurate fix. Geofence errors other
 * than "not available" are reported as GeofenceException, and transitions are passed on as request
 * ids plus a mapped transition type. Any exception during handling goes to the listener instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using VelraNia.Mobile.Geofencing;

namespace VelraNia.Mobile.Droid.Implementations
{
    [Service]
    public class GeofenceTransitionIntentService : IntentService
    {
        /// <summary>
        /// Static, so every service instance the system creates reports to the same listener. With
        /// none set, events are dropped.
        /// </summary>
        private static IGeofenceTransitionListener _listener;

        public static void SetListener(IGeofenceTransitionListener listener)
        {
            _listener = listener;
        }

        protected override async void OnHandleIntent(Intent intent)
        {
            try
            {
                // One intent may carry a location result, a geofencing event or both, so the two
                // are checked independently.
                var locationResult = LocationResult.ExtractResult(intent);
                if (locationResult != null)
                {
                    if (!locationResult.Locations.IsNullOrEmpty())
                    {
                        // Accuracy is a radius in metres, so ascending order puts the most precise
                        // fix first; fixes at 65 m and 12 m pick the 12 m one.
                        var locations = locationResult.Locations.OrderBy(a => a.Accuracy);
                        var location = locations.First();
                        if (_listener != null) await _listener.OnLocationChanged(location);
                    }
                }

                var geofencingEvent = GeofencingEvent.FromIntent(intent);
                if (geofencingEvent != null)
                {
                    if (geofencingEvent.HasError) // Error
                    {
                        var msg = CSGeofenceService.GetErrorFromCode(geofencingEvent.ErrorCode);
                        // GeofenceNotAvailable errors are skipped. Other codes reach the listener
                        // with the message from CSGeofenceService.
                        if (geofencingEvent.ErrorCode != GeofenceStatusCodes.GeofenceNotAvailable)
                            _listener?.OnError(new GeofenceException(msg));
                    }
                    else
                    {
                        var geofences = geofencingEvent.TriggeringGeofences;
                        // A successful event with no triggering geofences ends handling without
                        // telling the listener.
                        if (geofences == null) return;

                        var transitionType = GetTransitionType(geofencingEvent.GeofenceTransition);

                        var ids = geofences.Select(x => x.RequestId);

                        _listener?.OnTransition(ids, transitionType);
                    }
                }
            }
            catch (Exception ex)
            {
                _listener?.OnError(new GeofenceException("GeofenceTransitionIntentService.OnHandleIntent: " + ex.Message));
            }
        }

        /// <summary>
        /// Any code other than enter, exit or dwell maps to CSTransitionType.Error.
        /// </summary>
        private CSTransitionType GetTransitionType(int code)
        {
            switch (code)
            {
                case Geofence.GeofenceTransitionEnter:
                    return CSTransitionType.Enter;

                case Geofence.GeofenceTransitionExit:
                    return CSTransitionType.Exit;

                case Geofence.GeofenceTransitionDwell:
                    return CSTransitionType.Dwell;

                default:
                    return CSTransitionType.Error;
            }
        }

        /// <summary>
        /// OnLocationChanged is awaited by the service, while OnTransition and OnError are called
        /// synchronously.
        /// </summary>
        public interface IGeofenceTransitionListener
        {
            void OnTransition(IEnumerable<string> keys, CSTransitionType transitionType);
            void OnError(GeofenceException error);
            System.Threading.Tasks.Task OnLocationChanged(Location location);
        }
    }
}
