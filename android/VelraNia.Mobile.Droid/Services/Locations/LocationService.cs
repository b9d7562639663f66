using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Locations;
using Autofac;
using Serilog;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Implementations;
using VelraNia.Mobile.Droid.Helpers;
using Plugin.CurrentActivity;
using System.Collections.Generic;

namespace VelraNia.Mobile.Droid.Services.Locations
{
    /// <summary>
    /// Gives device location through the fused provider and tracks whether a location provider is
    /// switched on. Every status check rereads permission, provider and Play Services state.
    /// </summary>
    public class LocationService : ILocationService
    {
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Returns the last value pushed to the subject, refreshed only by the providers-changed
        /// broadcast or CheckCurrentStatus.
        /// </summary>
        bool ILocationService.CurrentlyEnabled => _enabledSubject.Value;
        bool ILocationService.Permitted => CheckStatus().permitted;

        /// <summary>
        /// Each read builds a new observable, so every subscription starts its own fused client and
        /// location request.
        /// </summary>
        IObservable<GpsTrakLocation> ILocationService.Locations => StartUpdatingLocations();
        IObservable<bool> ILocationService.Enabled => _enabledSubject;

        /// <summary>
        /// Starts false and is replaced in the constructor by the real provider state.
        /// </summary>
        private readonly BehaviorSubject<bool> _enabledSubject = new BehaviorSubject<bool>(false);

        public LocationService(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;

            var initialEnabled = CheckStatus().available;
            _enabledSubject.OnNext(initialEnabled);

            // Fires when the GPS or network provider is toggled; a value is pushed only on change,
            // so subscribers never see the same state twice in a row.
            var receiver = new CSBroadcastReceiver((ctx, i) =>
            {
                var (permitted, available, playServicesAvailable) = CheckStatus();
                var current = _enabledSubject.Value;
                if (current != available)
                {
                    _enabledSubject.OnNext(available);
                }
            });
            global::Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter("android.location.PROVIDERS_CHANGED"));
        }

        /// <summary>
        /// Check order decides the marker when several checks fail: disabled first, then
        /// permission, then Play Services. Returns null when the provider has no cached location.
        /// </summary>
        async Task<GpsTrakLocation> ILocationService.GetLastLocation()
        {
            var status = CheckStatus();
            if (!status.available)
            {
                return GpsTrakLocation.NotEnabled;
            }

            if (!status.permitted)
            {
                return GpsTrakLocation.NotPermitted;
            }

            if (!status.playServicesAvailable)
            {
                return GpsTrakLocation.NotAvailable;
            }

            var client = LocationServices.GetFusedLocationProviderClient(global::Android.App.Application.Context);

            var resultLocation = await client.GetLastLocationAsync();
            client.Dispose();

            return resultLocation?.ToGeoLocation();
        }

        async Task<GpsTrakLocation> ILocationService.GetPresentLocation(int maxWaitTime)
        {
            var status = CheckStatus();
            if (!status.available)
            {
                // Google Services may be enabled, but Device Location may be disabled
                return GpsTrakLocation.NotEnabled;
            }

            if (!status.permitted)
            {
                return GpsTrakLocation.NotPermitted;
            }

            if (!status.playServicesAvailable)
            {
                return GpsTrakLocation.NotAvailable;
            }

            using (var client = LocationServices.GetFusedLocationProviderClient(global::Android.App.Application.Context))
            {
                // A cached location wins even if stale; the accumulator waits for a fix only when
                // none is cached.
                var resultLocation = await client.GetLastLocationAsync();
                if (resultLocation != null)
                {
                    return resultLocation.ToGeoLocation();
                }
            }
            
            // Child scope so anything the accumulator resolves is disposed once the wait ends.
            using (var scope = _lifetimeScope.BeginLifetimeScope())
            {
                var accumulator = scope.Resolve<ILocationAccumulator>();
                return await accumulator.GetLocation(maxWaitTime);
            }
        }

        /// <summary>
        /// permitted means fine location is not denied; available means GPS or network provider is
        /// on. Every failed Play Services check sends a reporting event, so repeated calls report
        /// repeatedly.
        /// </summary>
        private (bool permitted, bool available, bool playServicesAvailable) CheckStatus()
        {
            var hasPermissions = PermissionHelper.FilterForDeniedSelfCheckPermissions(
                global::Android.App.Application.Context, 
                global::Android.Manifest.Permission.AccessFineLocation)
                .IsNullOrEmpty();

            var manager = (LocationManager)global::Android.App.Application.Context.GetSystemService(Context.LocationService);
            var providerEnabled = new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider }
                .Any(a => manager.IsProviderEnabled(a));

            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            var googleApiAvailability = GoogleApiAvailability.Instance;
            const int code = 1;

            var playServicesAvailable = true;
            if (!googleApiAvailability.CheckGoogleApiAvailabily(activity, code))
            {
                var reportingService = _lifetimeScope.Resolve<IReportingService>();
                var userAcc = _lifetimeScope.Resolve<Func<VelraNia.Mobile.Domain.Authentication.User>>();

                reportingService.Event("Play Services Missing", new Dictionary<string, string>{
                    {"EmployeeId",  (userAcc() as AuthenticatedUser)?.EmployeeId.ToString() ?? "Not Logged In"},
                    { "Method", "GetPresentLocation" }});

                playServicesAvailable = false;
            }


            return (hasPermissions, providerEnabled, playServicesAvailable);
        }

        /// <summary>
        /// Permission is checked before provider state here, the reverse of the other methods.
        /// After a failed check one marker is emitted and the sequence never completes.
        /// </summary>
        private IObservable<GpsTrakLocation> StartUpdatingLocations() =>
            Observable.Create<GpsTrakLocation>(async obs =>
            {
                var client = LocationServices.GetFusedLocationProviderClient(global::Android.App.Application.Context);
                var locationCallback = GetLocationCallback(geoLocation => obs.OnNext(geoLocation));
                try
                {
                    var status = CheckStatus();
                    if (!status.permitted)
                    {
                        obs.OnNext(GpsTrakLocation.NotPermitted);
                        return Disposable.Create(() => client.Dispose());
                    }

                    if (!status.available)
                    {
                        obs.OnNext(GpsTrakLocation.NotEnabled);
                        return Disposable.Create(() => client.Dispose());
                    }

                    if (!status.playServicesAvailable)
                    {
                        obs.OnNext(GpsTrakLocation.NotAvailable);
                        return Disposable.Create(() => client.Dispose());
                    }

                    // The cached location goes out first so subscribers get a value before the
                    // first live update.
                    var lastLocation = await client.GetLastLocationAsync();
                    if (lastLocation != null)
                    {
                        obs.OnNext(lastLocation.ToGeoLocation());
                    }

                    // Updates arrive on the main looper, so subscribers run on the UI thread.
                    client.RequestLocationUpdates(GetLocationRequest(), locationCallback, global::Android.OS.Looper.MainLooper);

                }
                catch (Exception ex)
                {
                    // The disposable below is still returned, so disposing after an error still
                    // removes updates and releases the client.
                    obs.OnError(ex);
                }

                return Disposable.Create(() =>
                {
                    client.RemoveLocationUpdates(locationCallback);
                    client.Dispose();
                });
            });

        /// <summary>
        /// Both intervals at 1000 ms: at most one high-accuracy update per second.
        /// </summary>
        private LocationRequest GetLocationRequest() => new LocationRequest()
            .SetFastestInterval(1000)
            .SetInterval(1000)
            .SetPriority(LocationRequest.PriorityHighAccuracy);

        private LocationCallback GetLocationCallback(Action<GpsTrakLocation> onPost)
        {
            var locationCallback = new LocationCallback();

            locationCallback.LocationResult += (s, locationCallbaackResultEventArgs) =>
            {
                // Keeps the fix with the smallest positive accuracy radius; a batch with no usable
                // accuracy posts nothing.
                if (locationCallbaackResultEventArgs.Result.Locations.Any())
                {
                    var bestResult = locationCallbaackResultEventArgs
                        .Result
                        .Locations
                        .Where(a => a.HasAccuracy && a.Accuracy > 0)
                        .OrderBy(a => a.Accuracy)
                        .FirstOrDefault();

                    if (bestResult != null)
                    {
                        onPost(bestResult.ToGeoLocation());
                    }
                }
            };

            locationCallback.LocationAvailability += (s, locationCallbaackResultEventArgs) =>
            {
                // When location is lost, reports the cause: permission first, then provider;
                // anything else, Play Services included, becomes NotAvailable.
                if (!locationCallbaackResultEventArgs.Availability.IsLocationAvailable)
                {
                    var (permitted, available, playServicesAvailable) = CheckStatus();
                    if (!permitted)
                    {
                        onPost(GpsTrakLocation.NotPermitted);
                        return;
                    }
                    if (!available)
                    {
                        onPost(GpsTrakLocation.NotEnabled);
                        return;
                    }
                    onPost(GpsTrakLocation.NotAvailable);
                }
            };

            return locationCallback;
        }
        /// <summary>
        /// Pushes the current state even when unchanged, unlike the broadcast receiver.
        /// </summary>
        public void CheckCurrentStatus()
        {
            var (permitted, available, playServicesAvailable) = CheckStatus();
            _enabledSubject.OnNext(available);
        }
    }
}
