/*
 * Keeps the app's stored geofences registered with Google Play location services on Android, and
 * turns the transitions and location fixes the system reports back into calls on the shared base
 * class. Every add, remove and refresh first passes CheckConnectionAndPermissions, which starts
 * the clients on demand. It then writes the change to GeofenceStore and calls RegisterFenceList,
 * which rebuilds the system registration under a one-slot semaphore. When more than MAX_COUNT
 * fences are stored, only those closest to the last known position are registered and periodic
 * location updates are switched on, and each fix that moves the device at least a kilometre from
 * that position triggers another refresh so the chosen set follows the device. One PendingIntent
 * aimed at GeofenceTransitionIntentService carries both geofence events and location updates, and
 * this instance is set as that service's listener when services start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using Serilog;
using ActionType = VelraNia.Mobile.Geofencing.ActionType;
using Geofence = VelraNia.Mobile.Domain.Geofence;
using Location = Android.Locations.Location;

namespace VelraNia.Mobile.Droid.Implementations
{
    /// <summary>
    /// Implements IGeofenceTransitionListener so the intent service can hand OnTransition,
    /// OnLocationChanged and OnError back to this instance.
    /// </summary>
    public class CSGeofenceService : CSGeofenceServiceBase, IGeofenceTransitionListener, IDisposable
    {
        /// <summary>
        /// Upper bound on how many stored geofences are handed to the system at once; above it
        /// RegisterFenceList keeps only the 90 nearest to the last accepted position.
        /// </summary>
        private const int MAX_COUNT = 90;
        /// <summary>
        /// 1000 × 60 = 60,000 ms, one minute; used as each fence's loitering delay before a dwell
        /// transition and, through NOTIFICATION_RESPONSIVENESS, as its notification responsiveness.
        /// </summary>
        private const int DWELL_DELAY = 1000 * 60;
        //https://developer.android.com/training/location/change-location-settings
        private const int PRIORITY = LocationRequest.PriorityNoPower;
        /// <summary>
        /// 1000 × 60 × 60 = 3,600,000 ms, one hour, the requested interval for background location
        /// updates.
        /// </summary>
        private const int INTERVAL = 1000*60*60;
        /// <summary>
        /// 1000 × 60 × 30 = 1,800,000 ms, 30 minutes, the fastest rate at which location updates
        /// are accepted.
        /// </summary>
        private const int FASTEST_INTERVAL = 1000 * 60 * 30;
        /// <summary>
        /// Used twice: as the minimum displacement the location request asks for, and in
        /// OnLocationChanged as the distance below which a new fix is ignored.
        /// </summary>
        private const int SMALLEST_DISPLACEMENT_IN_METERS = 1000;
        private const int NOTIFICATION_RESPONSIVENESS = DWELL_DELAY;
        /// <summary>
        /// Converts the Haversine result from kilometres to metres so it can be compared with
        /// SMALLEST_DISPLACEMENT_IN_METERS.
        /// </summary>
        private const int METERS_IN_KM = 1000;
        /// <summary>
        /// Created in StartServices and set to null in ShutdownServices or Dispose; several guards
        /// treat null as services not started.
        /// </summary>
        private GeofencingClient _geofenceClient;
        private FusedLocationProviderClient _fusedLocationProviderClient;
        private readonly LocationRequest _backgroundLocationRequest;
        /// <summary>
        /// Shared by geofence registration and location updates, so removing by this intent clears
        /// every registration made through it.
        /// </summary>
        private PendingIntent _pendingIntent;
        /// <summary>
        /// Position last used to pick the closest fences; both values stay 0 until the first fix
        /// reaches OnLocationChanged, so a closest-fence selection before then measures from 0, 0.
        /// </summary>
        private double _currentLatitude;
        private double _currentLongitude;
        /// <summary>
        /// False until OnLocationChanged stores its first fix, which is accepted without any
        /// distance check.
        /// </summary>
        private bool _initialLocationUpdateComplete;
        /// <summary>
        /// Records whether location updates are currently requested, so Begin and Stop calls are
        /// not repeated.
        /// </summary>
        private bool _locationsUpdating;
        /// <summary>
        /// Initial and maximum count of 1, so only one RegisterFenceList runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Identifiers last registered successfully; compared with each newly chosen set so
        /// re-registration can be skipped when nothing changed.
        /// </summary>
        private HashSet<string> _geofenceIdentifierHashSet;
        private readonly IReportingService _reportingService;
        private readonly ILogger _logger;
        /// <summary>
        /// Called on every location fix, so the authentication check reflects the current user
        /// rather than one captured at construction.
        /// </summary>
        private readonly Func<User> _getUser;

        /// <summary>
        /// Wraps the data access in a GeofenceStore for the base class. No API clients are created
        /// here; StartServices creates them, either when called directly or through any public
        /// operation's permission check.
        /// </summary>
        public CSGeofenceService(IDataAccess<Geofence> geofenceDataAccess, IReportingService reportingService, ILogger logger, Func<User> getUser) : base(new GeofenceStore(geofenceDataAccess))
        {
            _initialLocationUpdateComplete = false;
            _locationsUpdating = false;
            _semaphore = new SemaphoreSlim(1, 1);
            _geofenceIdentifierHashSet = new HashSet<string>();
            // Built once and reused by every BeginHighAccuracyBackgroundUpdates call.
            _backgroundLocationRequest = new LocationRequest()
                .SetPriority(PRIORITY)
                .SetInterval(INTERVAL)
                .SetFastestInterval(FASTEST_INTERVAL)
                .SetSmallestDisplacement(SMALLEST_DISPLACEMENT_IN_METERS);
            _reportingService = reportingService;
            _logger = logger;
            _getUser = getUser;
        }

        /// <summary>
        /// A call while IsInitialized is already true returns true without doing any work. The
        /// listener is set before the pending intent can deliver anything, and IsInitialized
        /// becomes true only after both clients exist. On failure the error goes to the base Error
        /// handler and the current IsInitialized value is returned.
        /// </summary>
        public override async Task<bool> StartServices()
        {
            const string location = nameof(CSGeofenceService) + "." + nameof(StartServices);
            if (IsInitialized)
            {
                return IsInitialized;
            }

            try
            {
                _logger.Information(location);
                GeofenceTransitionIntentService.SetListener(this);
                _pendingIntent = GetPendingIntent();
                _fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(global::Android.App.Application.Context);
                _geofenceClient = LocationServices.GetGeofencingClient(global::Android.App.Application.Context);
                IsInitialized = true;
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Error(new GeofenceException("An error occurred while starting Geofence services", ex));
                _logger.Error(ex, location);
                return IsInitialized;
            }
        }

        /// <summary>
        /// Undoes StartServices: location updates and geofences registered through the pending
        /// intent are removed before each client is disposed and nulled, and IsInitialized is then
        /// cleared so the next operation restarts. A failure is logged and reported and false is
        /// returned; nothing is rethrown.
        /// </summary>
        public override async Task<bool> ShutdownServices()
        {
            string location = nameof(CSGeofenceService) + "." + nameof(ShutdownServices);
            try
            {
                _logger.Information(location);

                if (_fusedLocationProviderClient != null)
                {
                    await _fusedLocationProviderClient.RemoveLocationUpdatesAsync(_pendingIntent);
                    _fusedLocationProviderClient.Dispose();
                    _fusedLocationProviderClient = null;
                    _locationsUpdating = false;
                }
               
                if (_geofenceClient != null)
                {
                    await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);
                    _geofenceClient.Dispose();
                    _geofenceClient = null;
                }

                IsInitialized = false;
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, location);
                _reportingService.HandledException(ex);
                return false;
            }
        }

        /// <summary>
        /// Wraps the single model in a one-element array and delegates to AddGeofencesAsync; any
        /// exception escaping that becomes an Unknown error status.
        /// </summary>
        public override async Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel geofenceModel)
        {
            try
            {
                return await AddGeofencesAsync(new []{geofenceModel});
            }
            catch (Exception e)
            {
                return Error(e, ActionType.Unknown);
            }
        }

        public override async Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> newGeofenceModelList)
        {
            string location = nameof(CSGeofenceService) + "." + nameof(AddGeofencesAsync);
            // Null or empty input returns HasError false, so callers see nothing-to-add as a no-op
            // rather than an error.
            if (newGeofenceModelList.IsNullOrEmpty())
            {
                _logger.Warning(location + @" - No Geofences to add.");
                return new CSGeofenceActionStatus(false, "No Geofences to add.", ActionType.Unknown);
            }

            try
            {
                CSGeofenceActionStatus status = await CheckConnectionAndPermissions(location, "Cannot add Geofences.",
                    ActionType.Unknown);
                if (status.HasError) { return status; }
                // Stored fences are merged with the new ones by the base MergeFences and the
                // result is written back, so the whole stored list, not just the additions, is
                // then registered.
                IEnumerable<GeofenceModel> currentFenceList = await GetCurrentGeofences();

                IEnumerable<GeofenceModel> mergedFenceList = MergeFences(newGeofenceModelList, currentFenceList).ToList();

                // The store is updated before registration, so it keeps the merged list even if
                // registering with the system then fails.
                GeofenceStore.AddOrUpdateGeofences(mergedFenceList);

                CSGeofenceActionStatus actionStatus = await RegisterFenceList();
                // Keeps the registration result's error flag and message but relabels the action
                // type.
                return new CSGeofenceActionStatus(actionStatus.HasError, actionStatus.Message, ActionType.Unknown);
            }
            catch (ApiException ex)
            {
                CSGeofenceActionStatus actionStatus = HandleStatus(ex.StatusCode, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, location);
                CSGeofenceActionStatus actionStatus = HandleStatus(CommonStatusCodes.Error, ActionType.Unknown);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Unknown);
            }
        }

        /// <summary>
        /// Clears the store and then calls RegisterFenceList, which finds nothing to register,
        /// removes all system geofences, stops location updates and shuts the services down.
        /// </summary>
        public override async Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync()
        {
            string location = nameof(CSGeofenceService) + "." + nameof(RemoveAllGeofencesAsync);
            try
            {
                CSGeofenceActionStatus status = await CheckConnectionAndPermissions(location, "Cannot remove Geofences.",
                    ActionType.Remove);
                if (status.HasError) { return status; }

                await GeofenceStore.ClearAllGeofences();

                CSGeofenceActionStatus actionStatus = await RegisterFenceList();
                return new CSGeofenceActionStatus(actionStatus.HasError, actionStatus.Message, ActionType.Remove);
            }
            catch (ApiException ex)
            {
                CSGeofenceActionStatus actionStatus = HandleStatus(ex.StatusCode, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, location);
                CSGeofenceActionStatus actionStatus = HandleStatus(CommonStatusCodes.Error, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
        }

        public override async Task<CSGeofenceActionStatus> RemoveGeofencesAsync(
            params string[] geofenceIdentifierList)
        {
            string location = nameof(CSGeofenceService) + "." + nameof(RemoveAllGeofencesAsync);
            // An empty or null identifier list is a non-error no-op and makes no API call.
            if (geofenceIdentifierList.IsNullOrEmpty())
            {
                _logger.Warning(location + @" - No Geofences to remove.");
                return new CSGeofenceActionStatus(false, location + ". No Geofences to remove.", ActionType.Remove);
            }

            try
            {
                CSGeofenceActionStatus status = await CheckConnectionAndPermissions(location, "Cannot remove Geofences.",
                    ActionType.Remove);
                if (status.HasError) { return status; }

                // Identifiers are deleted from the store first; RegisterFenceList then registers
                // whatever remains.
                await GeofenceStore.DeleteGeofences(geofenceIdentifierList);

                CSGeofenceActionStatus actionStatus = await RegisterFenceList();
                return new CSGeofenceActionStatus(actionStatus.HasError, actionStatus.Message, ActionType.Unknown);
            }
            catch (ApiException ex)
            {
                CSGeofenceActionStatus actionStatus = HandleStatus(ex.StatusCode, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, location);
                CSGeofenceActionStatus actionStatus = HandleStatus(CommonStatusCodes.Error, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
        }

        /// <summary>
        /// The public refresh always forces re-registration, even when the chosen identifier set is
        /// unchanged; location-driven refreshes call the private overload with force false instead.
        /// </summary>
        public override async Task<CSGeofenceActionStatus> RefreshAsync()
        {
            return await RefreshAsync(force: true);
        }

        /// <summary>
        /// Turns a null or empty store result into an empty sequence so callers can enumerate
        /// without null checks.
        /// </summary>
        public override async Task<IEnumerable<GeofenceModel>> GetCurrentGeofences()
        {
            IEnumerable<GeofenceModel> fenceList = await GeofenceStore.GetStoredGeofences();
            return fenceList.IsNullOrEmpty() ? Enumerable.Empty<GeofenceModel>() : fenceList;
        }
        
        /// <summary>
        /// Requests periodic location updates through the shared pending intent. Skipped when
        /// updates are already requested or services are not started. Without location permission
        /// it returns quietly and the flag stays false, so a later call tries again. Errors go to
        /// the base Error handler and the reporting service.
        /// </summary>
        public async Task BeginHighAccuracyBackgroundUpdates()
        {
            if(_locationsUpdating || _fusedLocationProviderClient == null) { return; }

            try
            {
                if (CheckStatus().permissionIsGranted)
                {
                    await _fusedLocationProviderClient.RequestLocationUpdatesAsync(_backgroundLocationRequest, _pendingIntent);
                    _locationsUpdating = true;
                }
            }
            catch (Exception ex)
            {
                Error(new GeofenceException("An error occurred while starting background location updates", ex));
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Acts only when updates were requested and the client still exists. The flag is cleared
        /// only after removal succeeds, so a failed removal leaves it true and a later call can
        /// retry.
        /// </summary>
        public async Task StopHighAccuracyBackgroundUpdates()
        {
            if (!_locationsUpdating || _fusedLocationProviderClient == null) { return; }

            try
            {
                await _fusedLocationProviderClient.RemoveLocationUpdatesAsync(_pendingIntent);
                _locationsUpdating = false;
            }
            catch (Exception ex)
            {
                Error(new GeofenceException("An error occurred while trying to stop background location updates", ex));
                _reportingService.HandledException(ex);
            }           
        }

        /// <summary>
        /// Maps a Play services status code to a readable message that includes the number; any
        /// code not listed gets the generic message. HandleStatus builds its status messages from
        /// this.
        /// </summary>
        public static string GetErrorFromCode(int code)
        {
            switch (code)
            {
                case GeofenceStatusCodes.GeofenceNotAvailable:
                    return $"ERROR CODE ({code}): Geofence not available on this device. Location services may be disabled or restricted.";
                case GeofenceStatusCodes.GeofenceTooManyGeofences:
                    return $"ERROR CODE ({code}): Too many geofences currently running.";
                case GeofenceStatusCodes.GeofenceTooManyPendingIntents:
                    return $"ERROR CODE ({code}): Too many pending intents.";
                case CommonStatusCodes.ApiNotConnected:
                    return $"ERROR CODE ({code}): The client attempted to call a method from an API that failed to connect.";
                case CommonStatusCodes.Canceled:
                    return $"ERROR CODE ({code}): The result was canceled either due to client disconnect or PendingResult.cancel().";
                case CommonStatusCodes.DeveloperError:
                    return $"ERROR CODE ({code}): The application is misconfigured.";
                case CommonStatusCodes.Interrupted:
                    return $"ERROR CODE ({code}): A blocking call was interrupted while waiting and did not run to completion.";
                case CommonStatusCodes.ResolutionRequired:
                    return $"ERROR CODE ({code}): Completing the operation requires some form of resolution.";
                case CommonStatusCodes.NetworkError:
                    return $"ERROR CODE ({code}): A network error occurred.";
                case CommonStatusCodes.Error:
                    return $"ERROR CODE ({code}): The operation failed with no more detailed information.";
                case GeofenceStatusCodes.GeofenceRequestTooFrequent:
                    return $"ERROR CODE ({code}): The app has been adding Geofences too frequently.";
                default:
                    return $"ERROR CODE ({code}): An unkown error occurred while handling geofence action.";
            }
        }

        /// <summary>
        /// Synchronous teardown, since Dispose cannot await: removes updates and geofences for the
        /// pending intent and drops both clients. The null-conditional calls make it do nothing for
        /// a service never started or already shut down.
        /// </summary>
        public void Dispose()
        {
            _fusedLocationProviderClient?.RemoveLocationUpdates(_pendingIntent);
            _fusedLocationProviderClient?.Dispose();
            _fusedLocationProviderClient = null;
            _geofenceClient?.RemoveGeofences(_pendingIntent);
            _geofenceClient?.Dispose();
            _geofenceClient = null;
        }

        /** Intent callbacks */
        async Task IGeofenceTransitionListener.OnTransition(IEnumerable<string> geofenceIdentifierList,
            CSTransitionType type)
        {
            // Only identifiers still in the store are handled, and duplicates collapse in the hash
            // set. For example, reported {A, X} with a store of {A, B} handles only A, because X
            // has no stored model.
            HashSet<string> geofenceIdHashSet = geofenceIdentifierList.ToHashSet();
            List<GeofenceModel> currentGeofenceList = (await GetCurrentGeofences())
                .Where(a => geofenceIdHashSet.Contains(a.Identifier))
                .ToList();

            // An unrecognised transition type returns before any handler runs.
            Action<GeofenceModel> handler;
            switch (type)
            {
                case CSTransitionType.Enter:
                    handler = HandleRegionEntered;
                    break;
                case CSTransitionType.Exit:
                    handler = HandleRegionExited;
                    break;
                case CSTransitionType.Dwell:
                    handler = HandleRegionDwelled;
                    break;
                default:
                    return;
            }

            // Each matched fence is logged and passed to the handler; an exception from a handler
            // stops the loop and goes to the base Error handler.
            try
            {
                if (handler != null && !currentGeofenceList.IsNullOrEmpty())
                {
                    foreach (GeofenceModel geofence in currentGeofenceList)
                    {
                        _logger.Information($"{nameof(CSGeofenceService)}.{nameof(IGeofenceTransitionListener.OnTransition)} - Id: {geofence.Identifier}, Lat: {geofence.Latitude}, Long: {geofence.Longitude}, Transition: {type}.");
                        handler(geofence);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            } 
        }
        
        /// <summary>
        /// Runs only for an AuthenticatedUser. The first fix is stored and triggers an unforced
        /// refresh; later fixes refresh only when they are at least SMALLEST_DISPLACEMENT_IN_METERS
        /// from the stored point. A 1.2 km Haversine result gives 1,200 m, so the point moves and
        /// fences are chosen again; 0.4 km gives 400 m and nothing changes, so small steps add up
        /// against the last refreshed point rather than the last fix.
        /// </summary>
        async Task IGeofenceTransitionListener.OnLocationChanged(Location location)
        {
            if (_getUser() is AuthenticatedUser)
            {
                if (_initialLocationUpdateComplete)
                {
                    double kmDifference =
                        Haversine.CalculateDistanceKm(_currentLatitude, _currentLongitude, location.Latitude,
                            location.Longitude);
                    double movementInMeters = kmDifference*METERS_IN_KM;

                    if (movementInMeters >= SMALLEST_DISPLACEMENT_IN_METERS)
                    {
                        _currentLatitude = location.Latitude;
                        _currentLongitude = location.Longitude;

                        _logger.Information(
                            $"{nameof(CSGeofenceService)}.{nameof(IGeofenceTransitionListener.OnLocationChanged)} - Distance Updated: Lat: {_currentLatitude}, Long: {_currentLongitude}.  Distance from last refreshed location {movementInMeters} meters.");
                        // Unforced, so RegisterFenceList re-registers only when the identifiers of
                        // the closest set actually change.
                        await RefreshAsync(false);
                    }
                }
                else
                {
                    _currentLatitude = location.Latitude;
                    _currentLongitude = location.Longitude;
                    _initialLocationUpdateComplete = true;
                    _logger.Information(
                        $"{nameof(CSGeofenceService)}.{nameof(IGeofenceTransitionListener.OnLocationChanged)} - Initial Location: Lat: {_currentLatitude}, Long: {_currentLongitude}.");
                    await RefreshAsync(false);
                }
            }
        }

        /// <summary>
        /// Forwards errors raised by the intent service to the base Error handling.
        /// </summary>
        void IGeofenceTransitionListener.OnError(GeofenceException error)
        {
            Error(error);
        }

        /// <summary>
        /// Shared by the public RefreshAsync and by location fixes; passes force through to
        /// RegisterFenceList and labels the result as a Refresh.
        /// </summary>
        private async Task<CSGeofenceActionStatus> RefreshAsync(bool force)
        {
            string location = nameof(CSGeofenceService) + "." + nameof(RefreshAsync);
            try
            {
                CSGeofenceActionStatus status = await CheckConnectionAndPermissions(location, "Could not refresh.", ActionType.Refresh);
                if (status.HasError) { return status; }

                CSGeofenceActionStatus actionStatus = await RegisterFenceList(force);
                return new CSGeofenceActionStatus(actionStatus.HasError, actionStatus.Message, ActionType.Refresh);
            }
            catch (ApiException ex)
            {
                CSGeofenceActionStatus actionStatus = HandleStatus(ex.StatusCode, ActionType.Remove);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Remove);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, location);
                CSGeofenceActionStatus actionStatus = HandleStatus(CommonStatusCodes.Error, ActionType.Refresh);
                return Error(new GeofenceException(actionStatus.Message, ex), ActionType.Refresh);
            }
        }
        
        /// <summary>
        /// Checks run in a fixed order and the first failure wins: start services if needed,
        /// confirm the geofencing client, then location permission, then whether a location
        /// provider is enabled. Each failure returns HasError true with the caller's message plus
        /// the reason, so callers stop before touching the store or the API.
        /// </summary>
        private async Task<CSGeofenceActionStatus> CheckConnectionAndPermissions(string location, string message,
            ActionType type)
        {
            if (!IsInitialized)
            {
                bool statusError = !await StartServices();
                if (statusError)
                {
                    _logger.Warning(location + @" - Could not initialize for Geofence.");
                    return new CSGeofenceActionStatus(true, "Could not initialize for Geofence.", type);
                }
            }

            bool hasConnection = await HasGeofenceClientConnection();
            if (!hasConnection)
            {
                _logger.Warning(location + @" - " + message + " Client not connected.");
                return new CSGeofenceActionStatus(true, message + " Client not connected.", type);
            }

            (bool permissionIsGranted, bool locationIsEnabled) = CheckStatus();
            if (!permissionIsGranted)
            {
                _logger.Warning(location + @" - " + message + " Not permitted.");
                return new CSGeofenceActionStatus(true, message + " Permission not given to access location.", type);
            }
            
            if (!locationIsEnabled)
            {
                _logger.Warning(location + @" - " + message + " Location not enabled.");
                return new CSGeofenceActionStatus(true, message + " Location services are not enabled on the device.", type);
            }

            return new CSGeofenceActionStatus(false, "No errors", type);
        }

        /// <summary>
        /// Rebuilds the system registration from the store. With more than MAX_COUNT stored, for
        /// example 120, the 90 closest to the current position are taken and background location
        /// updates are started; with 90 or fewer, all are taken and updates are stopped. An empty
        /// selection removes every system fence, stops updates and shuts the services down, so the
        /// next operation starts them again.
        /// </summary>
        private async Task<CSGeofenceActionStatus> RegisterFenceList(bool force = false)
        {
            try
            {
                const string location = nameof(CSGeofenceService) + "." + nameof(RegisterFenceList);
                // Held for the whole rebuild so concurrent adds, removes and location-driven
                // refreshes cannot interleave their API calls and hash set updates.
                await _semaphore.WaitAsync();

                /** Retrieve all fences from local storage **/
                List<GeofenceModel> geofenceModelList = (await GetCurrentGeofences()).ToList();

                bool filteringToClosest = geofenceModelList.Count > MAX_COUNT;
                List<GeofenceModel> registeringGeofenceModelList = filteringToClosest
                    ? GetClosestGeofences(MAX_COUNT, _currentLatitude, _currentLongitude, geofenceModelList).ToList()
                    : geofenceModelList;

                if (registeringGeofenceModelList.IsNullOrEmpty())
                {
                    _logger.Information(location + " - No Geofences to register.");
                    await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);
                    await StopHighAccuracyBackgroundUpdates();
                    await ShutdownServices();
                    _geofenceIdentifierHashSet.Clear();
                    return new CSGeofenceActionStatus(false, "No Geofences to register.", ActionType.Refresh);
                }

                // For example, registered {A, B} and selected {B, A} are equal, so nothing is sent
                // unless forced; a selection of {A, B, C} differs and triggers a full
                // remove-and-add.
                HashSet<string> geofenceHashSet =
                    registeringGeofenceModelList.Select(a => a.Identifier).ToHashSet();

                if (!_geofenceIdentifierHashSet.SetEquals(geofenceHashSet) | force)
                {
                    // Existing system fences for the pending intent are removed first, so the add
                    // replaces the whole set instead of adding to it.
                    await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);

                    int status = await RegisterGeofencesWithApi(registeringGeofenceModelList);

                    if (filteringToClosest)
                    {
                        _logger.Information(
                            $"{location} - Max limit reached ({geofenceModelList.Count}), registering ({MAX_COUNT}) based on closest Geofences from {_currentLatitude}, {_currentLongitude}.");
                        await BeginHighAccuracyBackgroundUpdates();
                    }
                    else
                    {
                        _logger.Information($"{location} - Added ({geofenceModelList.Count}) Geofences.");
                        await StopHighAccuracyBackgroundUpdates();
                    }
                    
                    // On failure the remembered set is emptied, so the next refresh sees a
                    // difference from any non-empty selection and retries.
                    _geofenceIdentifierHashSet = status == GeofenceStatusCodes.Success ? geofenceHashSet : new HashSet<string>();
                    return HandleStatus(status, ActionType.Refresh);
                }

                return new CSGeofenceActionStatus(false, "Geofences did not change.", ActionType.Refresh);
            }
            finally
            {
                // Runs even when the body throws, so the slot is never left taken.
                ReleaseSemaphore(_semaphore);
            }
        }

        /// <summary>
        /// The same context, request code 0 and UpdateCurrent give back one shared pending intent
        /// on every call; Mutable lets the system fill in the event details when it fires.
        /// </summary>
        private PendingIntent GetPendingIntent()
        {
            Intent intent = new Intent(global::Android.App.Application.Context, typeof(GeofenceTransitionIntentService));
            return PendingIntent.GetService(global::Android.App.Application.Context, 0, intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
        }

        private void HandleRegionEntered(GeofenceModel geofence)
        {
        }

        /// <summary>
        /// Exit and dwell events are forwarded to the base HandleBoundsCrossed together with the
        /// transition type.
        /// </summary>
        private void HandleRegionExited(GeofenceModel geofence)
        {
            HandleBoundsCrossed(geofence, CSTransitionType.Exit);
        }

        private void HandleRegionDwelled(GeofenceModel geofence)
        {
            HandleBoundsCrossed(geofence, CSTransitionType.Dwell);
        }

        /// <summary>
        /// Converts the models to Play services geofences and adds them in one request. It returns
        /// a status code instead of throwing: Success, the ApiException's status code, or
        /// CommonStatusCodes.Error, and each failure is also reported through Error. An empty list
        /// returns Success without calling the API.
        /// </summary>
        private async Task<int> RegisterGeofencesWithApi(IEnumerable<GeofenceModel> geofenceModelList)
        {
            List<IGeofence> geofenceList = geofenceModelList.Select(CreateGeofence).ToList();

            if (!geofenceList.IsNullOrEmpty())
            {
                GeofencingRequest geofencingRequest = new GeofencingRequest.Builder()
                    .AddGeofences(geofenceList)
                    .SetInitialTrigger(GeofencingRequest.InitialTriggerDwell)
                    .Build();
                try
                {
                    await _geofenceClient.AddGeofencesAsync(geofencingRequest, _pendingIntent);

                    return GeofenceStatusCodes.Success;
                }
                catch (ApiException ex)
                {
                    Error(new GeofenceException($"An API exception occurred with status code {ex.StatusCode} while trying to add geofences in {nameof(RegisterGeofencesWithApi)}",ex));
                    return ex.StatusCode;
                }
                catch (Exception ex)
                {
                    Error(new GeofenceException("An unknown error occurred while trying to add geofences in " + nameof(RegisterGeofencesWithApi),ex));
                    return CommonStatusCodes.Error;
                }
            }

            return GeofenceStatusCodes.Success;
        }

        /// <summary>
        /// Each fence is a circle at the model's coordinates, with its radius narrowed to float. It
        /// never expires, needs one minute of loitering for a dwell, and reports enter, exit and
        /// dwell. Its request id is the model Identifier, which OnTransition uses to find the model
        /// again.
        /// </summary>
        private IGeofence CreateGeofence(GeofenceModel options)
        {
            GeofenceBuilder builder = new GeofenceBuilder()
                .SetRequestId(options.Identifier)
                .SetCircularRegion(
                    options.Latitude,
                    options.Longitude,
                    (float)options.Radius
                )
                .SetExpirationDuration(global::Android.Gms.Location.Geofence.NeverExpire)
                .SetLoiteringDelay(DWELL_DELAY)
                .SetNotificationResponsiveness(NOTIFICATION_RESPONSIVENESS)
                .SetTransitionTypes(global::Android.Gms.Location.Geofence.GeofenceTransitionEnter | global::Android.Gms.Location.Geofence.GeofenceTransitionExit |
                                    global::Android.Gms.Location.Geofence.GeofenceTransitionDwell);

            return builder.Build();
        }

        /// <summary>
        /// Success and GeofenceNotAvailable both give HasError false, the latter with the
        /// explanatory message and a warning. Every other code is logged and passed through the
        /// base Error, whose status is returned.
        /// </summary>
        private CSGeofenceActionStatus HandleStatus(int status, ActionType type)
        {
            switch (status)
            {
                case GeofenceStatusCodes.Success:
                    _logger.Information($"Success on handling geofence - {type}");
                    return new CSGeofenceActionStatus(false, "Geofence handled successfully.", type);
                case GeofenceStatusCodes.GeofenceNotAvailable:
                    _logger.Warning($"Geofence not available - {type}");
                    return new CSGeofenceActionStatus(false, GetErrorFromCode(status), type);
                default:
                    _logger.Error("GEOF", "Error when trying to handle geofence - " + GetErrorFromCode(status));
                    return Error(new GeofenceException(GetErrorFromCode(status)), type);
            }
        }

        /// <summary>
        /// Starts services on demand; returns false when starting fails or the geofencing client is
        /// still null.
        /// </summary>
        private async Task<bool> HasGeofenceClientConnection()
        {
            bool notInitialized = !IsInitialized;

            if (notInitialized)
            {
                bool success = await StartServices();
                notInitialized = !success;
            }

            if (notInitialized || _geofenceClient == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases only when the count is 0, meaning the slot is taken; releasing past the maximum
        /// of 1 would throw SemaphoreFullException.
        /// </summary>
        private void ReleaseSemaphore(SemaphoreSlim semaphore)
        {
            if (semaphore != null && semaphore.CurrentCount == 0)
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Permission counts as granted only when neither fine nor background location is denied;
        /// location counts as enabled when either the GPS or the network provider is on.
        /// </summary>
        private (bool permissionIsGranted, bool locationIsEnabled) CheckStatus()
        {
            string[] locationPermissions =
            {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessBackgroundLocation
            };

            var deniedPermissionList =
                PermissionHelper.FilterForDeniedSelfCheckPermissions(global::Android.App.Application.Context,
                    locationPermissions);
            LocationManager manager =
                (LocationManager) Android.App.Application.Context.GetSystemService(global::Android.Content.Context
                    .LocationService);

            string[] locationProviders = {LocationManager.GpsProvider, LocationManager.NetworkProvider};

            bool locationIsEnabled = locationProviders.Any(a => manager.IsProviderEnabled(a));
            return (deniedPermissionList.IsNullOrEmpty(), locationIsEnabled);
        }
    }
}
