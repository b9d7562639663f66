/*
 * Background service that receives location and geofence intents from Google Play services and
 * forwards them to a single static listener. SetListener must be called before intents arrive, or
 * events go nowhere. Each intent is checked first for location results and then for a geofencing
 * event, so one intent can produce both callbacks. Any exception is reported to the listener as a
 * GeofenceException.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using VelraNia.Mobile.Geofencing;
using System;
using System.Linq;

namespace VelraNia.Mobile.Droid.Implementations
{
    [Service]
    public class GeofenceTransitionIntentService : IntentService
    {
        /// <summary>
        /// Static so it is shared with every instance the platform creates for the service; a later
        /// SetListener call replaces the previous listener.
        /// </summary>
        private static IGeofenceTransitionListener _geofenceTransitionListener;

        public static void SetListener(IGeofenceTransitionListener listener)
        {
            _geofenceTransitionListener = listener;
        }

        protected override async void OnHandleIntent(Intent intent)
        {
            try
            {
                var locationResults = global::Android.Gms.Location.LocationResult.ExtractResult(intent);

                if (locationResults?.Locations != null)
                {
                    if (!locationResults.Locations.IsNullOrEmpty())
                    {
                        // When several fixes arrive, the one with the smallest accuracy radius,
                        // meaning the most precise, is forwarded.
                        var location = locationResults.Locations.OrderBy(a => a.Accuracy).First();
                        await _geofenceTransitionListener?.OnLocationChanged(location);
                    }
                }

                var geofencingEvent = global::Android.Gms.Location.GeofencingEvent.FromIntent(intent);

                if (geofencingEvent != null)
                {
                    if (geofencingEvent.HasError)
                    {
                        var errorMessage = CSGeofenceService.GetErrorFromCode(geofencingEvent.ErrorCode);

                        // GeofenceNotAvailable errors are dropped without notifying the listener.
                        // Every other error code is turned into a message and reported.
                        if (geofencingEvent.ErrorCode != global::Android.Gms.Location.GeofenceStatusCodes.GeofenceNotAvailable)
                        {
                            _geofenceTransitionListener?.OnError(new GeofenceException(errorMessage)); //Bubble these up if a problem occurs
                        }
                    }
                    else
                    {
                        var triggeringGeofences = geofencingEvent.TriggeringGeofences;

                        if (triggeringGeofences.IsNullOrEmpty())
                        {
                            //Velrania doesn't go here because there will Geofence Triggering Events.
                            //(An example of a event with no triggering geofences is when the app is sensing changes while the Wifi Switch is off)
                            return;
                        }

                        var transitionType = GetTransitionType(geofencingEvent.GeofenceTransition);
                        // Only the request ids of the triggering geofences are passed on, together
                        // with the mapped transition type.
                        var geofenceIds = triggeringGeofences.Select(a => a.RequestId);
                        _geofenceTransitionListener?.OnTransition(geofenceIds, transitionType);
                    }
                }
            }
            catch (Exception ex)
            {
                _geofenceTransitionListener?.OnError(new GeofenceException("GeofenceTransitionIntentService.OnHandleIntent: " + ex.Message));
            }
        }

        /// <summary>
        /// Maps the Play services transition constants to the app's enum; any other code becomes
        /// Unknown.
        /// </summary>
        private CSTransitionType GetTransitionType(int code)
        {
            switch (code)
            {
                case global::Android.Gms.Location.Geofence.GeofenceTransitionEnter:
                    return CSTransitionType.Enter;
                case global::Android.Gms.Location.Geofence.GeofenceTransitionExit:
                    return CSTransitionType.Exit;
                case global::Android.Gms.Location.Geofence.GeofenceTransitionDwell:
                    return CSTransitionType.Dwell;
                default:
                    return CSTransitionType.Unknown;
            }
        }
    }
}
