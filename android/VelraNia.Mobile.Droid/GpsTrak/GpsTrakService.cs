namespace VelraNia.Mobile.Droid.GpsTrak
{
    using System.Diagnostics;
    using System.Reactive.Subjects;
    using Android.Content;
    using Android.Gms.Common;
    using VelraNia.Mobile.Domain.GpsTrak;
    using VelraNia.Mobile.Services.GpsTrak;
    using Serilog;
    using App = Android.App.Application;

    public class GpsTrakService : IGpsTrakService
    {
        /// <summary>
        /// Static, so toggles are serialized across every instance of this service, not just within
        /// one.
        /// </summary>
        private static readonly object _toggleLock = new object();

        private readonly IGpsTrakInitializer _initializer;
        private readonly Subject<GpsTrakLocation> _positionSubject = new Subject<GpsTrakLocation>();
        private bool _shouldBeTracking;

        public GpsTrakService(IGpsTrakInitializer initializer)
        {
            _initializer = initializer;
        }

        Subject<GpsTrakLocation> IGpsTrakService.PostedPositions => _positionSubject;

        bool IGpsTrakService.ShouldBeTracking
        {
            get { return _shouldBeTracking; }
            set { this.OnToggleTracking(value); }
        }

        private void OnToggleTracking(bool shouldTrack)
        {
            lock (_toggleLock)
            {
                // A repeated value returns before the initializer is touched, so Start or Stop is
                // never called twice in a row for the same state.
                if (_shouldBeTracking == shouldTrack)
                {
                    Debug.WriteLine("Ignoring redundant toggle");
                    return;
                }

                // The flag is set before the Play Services check, so the getter reports the
                // requested state even when nothing started, and a later toggle to the same value
                // is ignored.
                _shouldBeTracking = shouldTrack;

                var context = App.Context;
                if (GpsTrakService.IsGooglePlayServicesInstalled(context))
                {
                    if (shouldTrack)
                    {
                        _initializer.Start(context);
                    }
                    else
                    {
                        _initializer.Stop(context);
                    }
                }
                else
                {
                    Debug.WriteLine("GPS Track not enabled due to Google Play Services not installed.");
                }
            }
        }

        private static bool IsGooglePlayServicesInstalled(Context context)
        {
            var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (queryResult == ConnectionResult.Success)
            {
                Log.Information("Google Play Services is installed on this device.");
                return true;
            }

            // Only user-resolvable errors are logged; any other failure returns false without a
            // log entry.
            if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                var errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                Log.Warning("ManActivity: There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString);
            }

            return false;
        }
    }
}
