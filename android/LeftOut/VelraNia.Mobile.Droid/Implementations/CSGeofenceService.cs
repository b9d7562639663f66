/*
 * Keeps a persisted set of geofences registered with the Google Play Services location APIs on
 * Android and turns the system's transition callbacks into calls to the base class's crossing
 * handler. Add, remove and refresh each take one shared semaphore, start the clients lazily, check
 * location permission and provider state, update the GeofenceStore, and register fences through
 * one PendingIntent that targets GeofenceTransitionIntentService. When more than MAX_COUNT fences
 * are stored, only those closest to the last reported position are registered. In that case
 * periodic background location updates are also requested through the same PendingIntent. Those
 * fixes come back through OnLocationChanged, which calls RefreshAsync after a move of more than
 * one kilometre, so the registered subset follows the device.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.Extensions;
using Java.Lang;
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using AndroidX.Core.Content;

using Exception = System.Exception;

namespace VelraNia.Mobile.Droid.Implementations
{
  /// <summary>
  /// Acts as the listener that GeofenceTransitionIntentService calls back for transitions, location
  /// fixes and errors; StartServices registers this instance as that listener.
  /// </summary>
  public class CSGeofenceService : CSGeofenceServiceBase, 
     GeofenceTransitionIntentService.IGeofenceTransitionListener, 
     System.IDisposable
  {
    /// <summary>
    /// Upper bound on fences registered with the API; above it only the closest MAX_COUNT are sent.
    /// </summary>
    const int MAX_COUNT             = 100;
    /// <summary>
    /// Loitering delay in milliseconds before a dwell transition fires; 60000 ms is one minute.
    /// </summary>
    const int DWELL_DELAY           = 60000;
    /// <summary>
    /// Background location update interval in milliseconds; 3600000 ms is one hour.
    /// </summary>
    const int INTERVAL              = 3600000;
    /// <summary>
    /// Fastest accepted update interval; 1800000 ms is thirty minutes.
    /// </summary>
    const int FASTEST_INTERVAL      = 1800000;
    /// <summary>
    /// Minimum movement in metres between delivered location updates; 1000 m matches the
    /// one-kilometre refresh check in OnLocationChanged.
    /// </summary>
    const int SMALLEST_DISPLACEMENT = 1000;
    const int PRIORITY              = 105;
    /// <summary>
    /// Passed to SetNotificationResponsiveness for each fence, so a transition may be reported up
    /// to this many milliseconds late.
    /// </summary>
    const int NOTIFICATION_RESPONSIVENESS = 60000; // ms

    /// <summary>
    /// Single PendingIntent shared by geofence registration and background location requests;
    /// removing by it clears every fence registered with it.
    /// </summary>
    PendingIntent _pendingIntent;
    /// <summary>
    /// Null before StartServices and after ShutdownServices; HasConnection and ShutdownServices
    /// treat null as not connected.
    /// </summary>
    GeofencingClient _geofenceClient;
    FusedLocationProviderClient _locationProviderClient;
    /// <summary>
    /// Last reported position from OnLocationChanged; both stay 0 until the first fix, and
    /// GetClosestGeofences ranks fences against them.
    /// </summary>
    double _currentLat, _currentLon;
    /// <summary>
    /// False until the first location arrives, so the first fix, whose distance is measured from
    /// the 0,0 start values, never triggers a refresh.
    /// </summary>
    bool _initialLocationUpdateComplete;
    /// <summary>
    /// Tracks whether background updates were requested, making BeginLowAccuracyBackgroundUpdates
    /// and StopBackgroundLocationUpdates no-ops when already in that state.
    /// </summary>
    bool _locationsUpdating;
    
    /// <summary>
    /// Initial count 1, so only one add, remove or refresh runs at a time; it is released through
    /// ReleaseSemaphore.
    /// </summary>
    SemaphoreSlim _semaphore;
    LocationRequest _backgroundLocationRequest;
    
    public CSGeofenceService(IVelraNiaDatabase velraNiaDatabase) 
      : base(new GeofenceStore(velraNiaDatabase))
    {
      _semaphore = new SemaphoreSlim(1);
      // Built once and reused for every background location request.
      _backgroundLocationRequest = new LocationRequest()
        .SetPriority(PRIORITY)
        .SetInterval(INTERVAL)
        .SetSmallestDisplacement(SMALLEST_DISPLACEMENT)
        .SetFastestInterval(FASTEST_INTERVAL);
    }

    #region Service Overrides

    /// <summary>
    /// Returns at once when IsInitialized is already set. It takes no semaphore, so HasConnection
    /// and RefreshAsync can call it while their caller holds the semaphore.
    /// </summary>
    public override async Task<bool> StartServices()
    {
      try
      {
        if(IsInitialized)
        {
          return true;
        }
        Log.Information("CSGeofenceService.StartServices");

        // Set the listener for the background intent service.
        GeofenceTransitionIntentService.SetListener(this);

        // Create a PendingIntent for the background intent service.
        _pendingIntent = GetPendingIntent();
        
        // Both clients come from the application context; ShutdownServices disposes and nulls only
        // the geofencing client, while the provider client lives until Dispose.
        _locationProviderClient = LocationServices.GetFusedLocationProviderClient(Application.Context);
        _geofenceClient = LocationServices.GetGeofencingClient(Application.Context);

        // Set last, so a failure in any earlier step leaves the service uninitialized and the
        // catch below returns false.
        IsInitialized = true;
        return await Task.FromResult(true);
      }
      catch (Exception e)
      {
        // The failure goes to the base class error path as well as the log; the caller only sees
        // the boolean.
        Error(new GeofenceException("An error occurred while starting Geofence services", e));
        Log.Error(e, "CSGeofenceService.StartServices");
        return IsInitialized;
      }
    }

    /// <summary>
    /// Removes every fence registered under the PendingIntent and drops the geofencing client. It
    /// leaves the stored fences and any background location updates as they are, so a later
    /// HasConnection or RefreshAsync can start again and re-register from the store.
    /// </summary>
    public override async Task<bool> ShutdownServices()
    {
      try
      {
        Log.Debug("CSGeofenceService.ShutdownServices");
        // If already shutdown, no need to shutdown
        if(_geofenceClient == null)
        {
          return true;
        }

        await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);
        _geofenceClient.Dispose();
        _geofenceClient = null;

        // Clearing this makes the next HasConnection call StartServices again, which recreates the
        // geofencing client.
        IsInitialized = false;
        return true;
      }
      catch (Exception e)
      {
        Log.Error(e, "CSGeofenceService.ShutdownServices");
        App.Reporting.HandledException(e);
        return false;
      }
    }

    /// <summary>
    /// Wraps the single model in a one-element list so it follows the same semaphore, checks and
    /// limit handling as batch adds.
    /// </summary>
    public override async Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel options)
    {
      try
      {
        return await AddGeofencesAsync(new List<GeofenceModel> { options });
      }
      catch(Exception e)
      {
        return Error(e);
      }     
    }

    public override async Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> options)
    {
      // Returns before taking the semaphore; empty input yields a status whose first argument is
      // false, the same value HandleStatus uses for success.
      if(options.IsNullOrEmpty())
      {
        Log.Warning("CSGeofenceService.AddGeofencesAsync - No options to add");
        return new CSGeofenceActionStatus(false, "No geofences to add.");
      }

      try
      {
        // Every early return below releases explicitly, and the catch releases too.
        await _semaphore.WaitAsync();

        // HasConnection starts the services first if they are not initialized.
        if (!await HasConnection())
        {
          Log.Warning("CSGeofenceService.AddGeofencesAsync - Cannot add geofence, client not connected.");
          ReleaseSemaphore();
          // These early exits pass true as the first status argument, the opposite of
          // HandleStatus's success value, so they come back marked as failed.
          return new CSGeofenceActionStatus(true, "Cannot add geofence. Client not connected.");
        }

        // Check permissions
        (bool isPermitted, bool serviceProvider) = CheckStatus();

        if (!isPermitted)
        {
          Log.Warning("CSGeofenceService.AddGeofencesAsync - Cannot add geofence, permission not given.");
          // Permissions not given, so stop here
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot add geofence. Permission not given to access location.");
        }

        if (!serviceProvider)
        {
          Log.Warning("CSGeofenceService.AddGeofencesAsync - Cannot add geofence, location services not enabled.");
          // Location services not enabled.				
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot add geofence. Location services are not enabled on the device.");
        }
        
        // MergeFences combines the new options with the stored ones, and the result is saved
        // before any registration, so the store holds every fence even when only a subset is
        // registered.
        var currentFences = GetCurrentGeofences();
        var totalFences = MergeFences(options, currentFences);

        DataStore.AddOrUpdateGeofences(totalFences);

        CSGeofenceActionStatus status;
        // Example: if the merge yields 105 fences, that is above MAX_COUNT, so every fence is
        // removed from the API and the 100 closest to the last position are registered instead.
        if (totalFences.Count() > MAX_COUNT)
        {
          // Re-register with only the closest fences
          var closestFences = GetClosestGeofences(MAX_COUNT, _currentLat, _currentLon, totalFences);
          // Clears everything registered under the PendingIntent before re-registering the subset,
          // keeping the API count at or below MAX_COUNT.
          await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);

          // An empty subset releases and returns a non-error status; the fences removed just above
          // are not re-registered.
          if (!closestFences.Any())
          {
            ReleaseSemaphore();
            return new CSGeofenceActionStatus(false, "No geofences to add.");
          }
          
          status = HandleStatus(await RegisterGeofencesWithApi(closestFences), ActionType.Add);

          // leave listening for location updates
          await BeginLowAccuracyBackgroundUpdates();
          Log.Information("CSGeofenceService.AddGeofencesAsync - Max limit reached, re-registering based on closest fences.");
          ReleaseSemaphore();
          return status;
        }

        // Register all geofences with the API
        var result = await RegisterGeofencesWithApi(options);
        status = HandleStatus(result, ActionType.Add);

        // make sure we're not listening for location changes since we aren't at limit
        await StopBackgroundLocationUpdates();

        Log.Information("CSGeofenceService.AddGeofencesAsync - Added geofences for jobs {Ids}", options.Select(x => x.Identifier));
        ReleaseSemaphore();
        return status;
      }
      catch(Exception e)
      {
        Log.Error(e, "CSGeofenceService.AddGeofencesAsync");
        ReleaseSemaphore();
        return Error(e);
      }
    }

    /// <summary>
    /// Unregisters everything, clears the store, stops background updates and shuts the clients
    /// down; later calls restart them through HasConnection.
    /// </summary>
    public override async Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync()
    {
      try
      {
        // Waited inside the try, so the outer catch also releases; ReleaseSemaphore's count check
        // stops a second release from raising the count above one.
        await _semaphore.WaitAsync();

        if (!await HasConnection())
        {
          Log.Warning("CSGeofenceService.RemoveAllGeofencesAsync - Cannot remove geofences. Client not connected.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofences. Client not connected.", ActionType.Remove);
        }

        // Check permissions
        (bool isPermitted, bool serviceProvider) = CheckStatus();

        if (!isPermitted)
        {
          Log.Warning("CSGeofenceService.RemoveAllGeofencesAsync - Cannot remove geofences. Not permitted.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofence. Permission not given to access location.", ActionType.Remove);
        }

        if (!serviceProvider)
        {
          Log.Warning("CSGeofenceService.RemoveAllGeofencesAsync - Cannot remove geofences, location services not enabled.");
          // Location services not enabled.				
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofences. Location services are not enabled on the device.", ActionType.Remove);
        }


        // Remove all geofences
        try
        {
          await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);
          // 0 is the success status code, so this builds the success result without asking the API
          // for one.
          var geoStatus = HandleStatus(0, ActionType.Remove);
          // The store is cleared only after the API removal returned without throwing; if it
          // throws, the stored fences remain.
          DataStore.ClearAllGeofences();
          await StopBackgroundLocationUpdates();
          // ShutdownServices takes no semaphore, so calling it here while holding one does not
          // block.
          await ShutdownServices();
          Log.Information("CSGeofenceService.RemoveAllGeofencesAsync - All geofences unregistered.");
          ReleaseSemaphore();
          return geoStatus;

        }
        catch (ApiException notAvailableException)
        {
          ReleaseSemaphore();
          // The API's own status code picks the message, which is then wrapped together with the
          // original exception.
          var status = HandleStatus(notAvailableException.StatusCode, ActionType.Remove);
          return Error(new GeofenceException(status.Message, notAvailableException), ActionType.Remove);
        }
        catch (Exception exc)
        {
          ReleaseSemaphore();
          // 13 maps in GetErrorFromCode to a failure with no more detailed information and is used
          // for any non-API exception.
          var status = HandleStatus(13, ActionType.Remove);
          return Error(new GeofenceException(status.Message, exc), ActionType.Remove);
        }
      }
      catch (Exception e)
      {
        ReleaseSemaphore();
        return Error(e, ActionType.Remove);
      }
    }

    /// <summary>
    /// Keys are fence identifiers, the same values CreateGeofence sets as request IDs.
    /// </summary>
    public override async Task<CSGeofenceActionStatus> RemoveGeofencesAsync(params string[] keys)
    {
      // Null or empty keys return a non-error status without touching the semaphore.
      if (keys == null || keys.Length == 0)
      {
        Log.Warning("CSGeofenceService.RemoveGeofencesAsync - No keys to remove");
        return new CSGeofenceActionStatus(false, "No geofences removed. No keys given.", ActionType.Remove);
      }

      try
      {
        await _semaphore.WaitAsync();

        if (!await HasConnection())
        {
          Log.Warning("CSGeofenceService.RemoveGeofencesAsync - Cannot remove geofences. Client not connected.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofences. Client not connected.", ActionType.Remove);
        }

        // Check permissions
        (bool isPermitted, bool serviceProvider) = CheckStatus();

        if (!isPermitted)
        {
          Log.Warning("CSGeofenceService.RemoveGeofencesAsync - Cannot remove geofences. Not permitted.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofences. Permission not given to access location.", ActionType.Remove);
        }

        if (!serviceProvider)
        {
          Log.Warning("CSGeofenceService.RemoveGeofencesAsync - Cannot remove geofences. Location not enabled.");
          // Location services not enabled.				
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot remove geofences. Location services are not enabled on the device.", ActionType.Remove);
        }


        // Remove specific geofences
        try
        {
          // Remove single or group of geofences
          await _geofenceClient.RemoveGeofencesAsync(keys.ToList());

          // remove from store
          DataStore.DeleteGeofences(keys);

          // Reached only when neither the API removal nor the store delete threw; 0 is the success
          // code.
          var geoStatus = HandleStatus(0, ActionType.Remove);

          // The remaining stored count decides the next step: none shuts the clients down, more
          // than MAX_COUNT starts or keeps background updates, otherwise they are stopped.
          var geofences = GetCurrentGeofences();

          if(geofences.IsNullOrEmpty())
          {
            await ShutdownServices();
          }
          else if(geofences.Count() > MAX_COUNT)
          {
            // The registered subset is left as it is here; choosing the closest fences again
            // happens in RefreshAsync.
            await BeginLowAccuracyBackgroundUpdates();
          }
          else
          {            
            await StopBackgroundLocationUpdates();
          }

          Log.Information("CSGeofenceService.RemoveGeofencesAsync - Geofences removed for {@Ids}.", keys);
          ReleaseSemaphore();
          return geoStatus;
        }
        catch (ApiException notAvailableException)
        {
          ReleaseSemaphore();
          var apiStatus = HandleStatus(notAvailableException.StatusCode, ActionType.Remove);
          return Error(new GeofenceException(apiStatus.Message, notAvailableException), ActionType.Remove);
        }
        catch (Exception e)
        {
          ReleaseSemaphore();
          var status = HandleStatus(13, ActionType.Remove); // Unknown error
          return Error(new GeofenceException(status.Message, e), ActionType.Remove);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "CSGeofenceService.RemoveGeofencesAsync");
        ReleaseSemaphore();
        return Error(e, ActionType.Remove);
      }
    }

    /// <summary>
    /// Re-registers the stored fences, or the closest MAX_COUNT of them, starting services first if
    /// needed; OnLocationChanged calls it after a move of more than one kilometre.
    /// </summary>
    public override async Task<CSGeofenceActionStatus> RefreshAsync()
    {
      // Taken before the try, unlike the other methods; any exception after this point releases in
      // the catch.
      await _semaphore.WaitAsync();

      try
      {
        // ensure we're initialized
        if(!IsInitialized)
        {
          // StartServices takes no semaphore itself, so calling it while holding this one does not
          // block.
          var initSuccessful = await StartServices();
          if(!initSuccessful)
          {
            Log.Warning("CSGeofenceService.Refresh - Could not initialize for refresh");
            ReleaseSemaphore();
            return new CSGeofenceActionStatus(true, "Could not initialize for geofence refresh.", ActionType.Refresh);
          }
        }

        if (!await HasConnection())
        {
          Log.Warning("CSGeofenceService.Refresh - Could not refresh, client not connected.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot refresh geofences. Client not connected.", ActionType.Refresh);
        }

        // Check permissions
        (bool isPermitted, bool serviceProvider) = CheckStatus();

        if (!isPermitted)
        {
          Log.Warning("CSGeofenceService.Refresh - Could not refresh, not permitted.");
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot refresh geofences. Permission not given to access location.", ActionType.Refresh);
        }

        if (!serviceProvider)
        {
          Log.Warning("CSGeofenceService.Refresh - Could not refresh, location not enabled.");
          // Location services not enabled.				
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(true, "Cannot refresh geofences. Location services are not enabled on the device.", ActionType.Refresh);
        }

        var currentFences = GetCurrentGeofences();
        IEnumerable<GeofenceModel> fencesToRefresh = new List<GeofenceModel>();
              
        // Example: with 150 stored fences, all are removed from the API and the 100 nearest to the
        // last fix are registered again, and background updates keep running so the set can follow
        // the device.
        if (currentFences.Count() > MAX_COUNT)
        {
          Log.Information("CSGeofenceService.Refresh - Max limit reached, re-registering based on closest geofences");
          fencesToRefresh = GetClosestGeofences(MAX_COUNT, _currentLat, _currentLon, currentFences);
          await _geofenceClient.RemoveGeofencesAsync(_pendingIntent);
          await BeginLowAccuracyBackgroundUpdates();
        }
        else
        {
          // At or below the limit all stored fences are sent again; adding a fence with an
          // existing request ID replaces it in the geofencing API.
          fencesToRefresh = currentFences;
          await StopBackgroundLocationUpdates();
        }

        // An empty store leaves nothing to watch, so the clients are shut down and a non-error
        // status is returned.
        if (!fencesToRefresh.Any())
        {
          await ShutdownServices();
          ReleaseSemaphore();
          return new CSGeofenceActionStatus(false, "No geofences to refresh.", ActionType.Refresh);
        }
        
        var status = await RegisterGeofencesWithApi(fencesToRefresh);
        var result = HandleStatus(status, ActionType.Refresh);
        // A failed registration shuts the services down, but the error status is still returned to
        // the caller.
        if(result.HasError)
        {
          Log.Warning("CSGeofenceService.Refresh - Error status returned - {Message}", result.Message);
          await ShutdownServices();
        }

        Log.Information("CSGeofenceService.Refresh - Success");
        ReleaseSemaphore();
        return result;
      }      
      catch (Exception e)
      {
        ReleaseSemaphore();
        return Error(e, ActionType.Refresh);
      }
    }

    /// <summary>
    /// Never returns null: a null from the store becomes an empty sequence, so callers can count
    /// and filter without checks.
    /// </summary>
    public override IEnumerable<GeofenceModel> GetCurrentGeofences()
    {
      var geofences = DataStore.GetStoredGeofences();
      return geofences ?? Enumerable.Empty<GeofenceModel>();
    }

    #endregion

    #region Geofence transition handlers

    /// <summary>
    /// Request code 0 and the same target component give the same PendingIntent on every call,
    /// which is what lets geofence and location requests share it.
    /// </summary>
    PendingIntent GetPendingIntent()
    {
      var intent = new Intent(Application.Context, typeof(GeofenceTransitionIntentService));

      // FLAG_UPDATE_CURRENT : if the described PendingIntent already exists, 
      // then keep it but replace its extra data with what is in this new Intent
      return PendingIntent.GetService(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);
    }

    #region FENCE STATUS UPDATED

    /// <summary>
    /// Called by the intent service with the request IDs from a transition. IDs not in the store
    /// are skipped, and each matched fence goes to the handler for the type; an unknown type
    /// returns before anything runs.
    /// </summary>
    void GeofenceTransitionIntentService.IGeofenceTransitionListener.OnTransition(IEnumerable<string> keys, CSTransitionType type)
    {
      // Deferred query: the store is read only when the loop below enumerates it.
      var fencesEntered = GetCurrentGeofences().Where(x => keys.Contains(x.Identifier));

      Action<GeofenceModel> action = null;
      switch(type)
      {
        case CSTransitionType.Entered:
          action = HandleRegionEntered;
          break;
        case CSTransitionType.Exited:
          action = HandleRegionExited;
          break;
        case CSTransitionType.Dwelled:
          action = HandleRegionDwelled;
          break;
        default:
          return;
      }

      // An exception from one handler ends the loop, so later fences in the same batch are not
      // handled; the error goes to the base class Error.
      try
      {
        if(action != null)
        {
          foreach (var region in fencesEntered)
          {
            action(region);
          }
        }
      }
      catch (Exception e)
      {
        Error(e);
      }
    }

    #endregion

    /// <summary>
    /// Receives fixes from the background location request; each one updates the last position used
    /// to choose the closest fences.
    /// </summary>
    async Task GeofenceTransitionIntentService.IGeofenceTransitionListener.OnLocationChanged(Location location)
    {
      Log.Debug($"CSGeofenceService.OnLocationChanged: Lat: {location.Latitude}, Long: {location.Longitude}");
      // Distance is measured from the previous fix before it is overwritten; for example, a move
      // to a point 1.4 km away gives 1.4, which passes the check below.
      var distance = Haversine.CalculateDistanceKm(_currentLat, _currentLon, location.Latitude, location.Longitude);

      _currentLat = location.Latitude;
      _currentLon = location.Longitude;

      // Only refresh the fences if location has changed substantially (1km)
      if (
        App.User is not null && 
        _initialLocationUpdateComplete &&
        distance > 1
      )
      {
        await RefreshAsync();
      }
      // Set after the check, so only the second and later fixes can trigger a refresh.
      _initialLocationUpdateComplete = true;
    }

    void GeofenceTransitionIntentService.IGeofenceTransitionListener.OnError(GeofenceException error)
    {
      Error(error);
    }

    /// <summary>
    /// Entry transitions are accepted but produce no action; only exit and dwell reach
    /// HandleBoundsCrossed.
    /// </summary>
    void HandleRegionEntered(GeofenceModel geofence)
    {
    }

    void HandleRegionExited(GeofenceModel geofence)
    {
      HandleBoundsCrossed(geofence, CSTransitionType.Exited);
    }

    void HandleRegionDwelled(GeofenceModel geofence)
    {
      HandleBoundsCrossed(geofence, CSTransitionType.Dwelled);
    }

    #endregion

    #region Util

    /// <summary>
    /// Builds one request from all models and returns a status code instead of throwing: 0 on
    /// success, the API status code on ApiException, 13 otherwise. InitialTriggerDwell makes a
    /// device already inside a fence report a dwell after the loitering delay.
    /// </summary>
    async Task<int> RegisterGeofencesWithApi(IEnumerable<GeofenceModel> options)
    {
      var geofences = options.Select(x => CreateGeofence(x)).ToList();
      var builder = new GeofencingRequest.Builder()
        .AddGeofences(geofences)
        .SetInitialTrigger(GeofencingRequest.InitialTriggerDwell);
      var geofenceRequest = builder.Build();

      try
      {
        await _geofenceClient.AddGeofencesAsync(geofenceRequest, _pendingIntent);
        return 0;
      }
      catch (ApiException apiException)
      {
        // The error is reported here, and the caller maps the returned code again through
        // HandleStatus.
        Error(new GeofenceException(
          $"An API exception occurred with status code {apiException.StatusCode} while trying to add geofences in {nameof(RegisterGeofencesWithApi)}",
          apiException));
        return apiException.StatusCode;
      }
      catch (Exception e)
      {
        Error(new GeofenceException($"An unknown error occurred while trying to add geofences in {nameof(RegisterGeofencesWithApi)}", e));
        // Unknown
        return 13;
      }
    }

    /// <summary>
    /// Each fence never expires, reports enter, exit and dwell, and uses the model's Identifier as
    /// request ID, so removal by key and the transition lookup both match it.
    /// </summary>
    IGeofence CreateGeofence(GeofenceModel options)
    { 
      return new GeofenceBuilder()
        .SetRequestId(options.Identifier)
        .SetCircularRegion(options.Latitude, options.Longitude, (float)options.Radius)
        .SetExpirationDuration(Geofence.NeverExpire)
        .SetLoiteringDelay(DWELL_DELAY)
        .SetNotificationResponsiveness(NOTIFICATION_RESPONSIVENESS)
        .SetTransitionTypes(
          Geofence.GeofenceTransitionDwell | Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit
        )
        .Build();
    }
      
    /// <summary>
    /// Requests periodic fixes through the shared PendingIntent so they reach the intent service
    /// and then OnLocationChanged. Without permission it returns quietly and the flag stays false,
    /// so a later call tries again.
    /// </summary>
    public async Task BeginLowAccuracyBackgroundUpdates()
    {
      if (_locationsUpdating)
      {
        return;
      }

      try
      {
        (bool isPermitted, bool _) = CheckStatus();

        if (isPermitted)
        {
          // In this class every caller has passed HasConnection first, which runs StartServices
          // and creates the provider client.
          await _locationProviderClient.RequestLocationUpdatesAsync(_backgroundLocationRequest, _pendingIntent);
          _locationsUpdating = true;
        }
      }
      catch (Exception e)
      {
        Error(new GeofenceException($"An error occurred while starting background location updates", e));
        App.Reporting.HandledException(e);
      }
    }

    /// <summary>
    /// The flag is cleared only after the removal succeeds, so a failed stop is tried again on the
    /// next call.
    /// </summary>
    public async Task StopBackgroundLocationUpdates()
    {
      if(!_locationsUpdating)
      {
        return;
      }

      try
      {
        await _locationProviderClient.RemoveLocationUpdatesAsync(_pendingIntent);
        _locationsUpdating = false;
      }
      catch (Exception e)
      {
        Error(new GeofenceException($"An error occurred while trying to stop background location updates", e));
        App.Reporting.HandledException(e);
      }
    }

    /// <summary>
    /// Maps a status code to a result. Success gives a non-error status, and GeofenceNotAvailable
    /// gives a non-error status carrying the code 1000 message from GetErrorFromCode; any other
    /// code goes through Error.
    /// </summary>
    CSGeofenceActionStatus HandleStatus(int status, ActionType type)
    {
      switch (status)
      {
        case (GeofenceStatusCodes.Success):
          Log.Information($"Success on handling geofence - {type}");
          return new CSGeofenceActionStatus(false, "Geofence handled successfully.", type);

        case (GeofenceStatusCodes.GeofenceNotAvailable):
          Log.Information($"Geofence not available - {type}");
          return new CSGeofenceActionStatus(false, GetErrorFromCode(status), type);

        default:
          Log.Error("GEOF", $"Error when trying to handle geofence - {GetErrorFromCode(status)}");
          return Error(new GeofenceException(GetErrorFromCode(status)), type);
      }        
    }

    /// <summary>
    /// Starts the services on demand; returns false when starting fails or the geofencing client is
    /// still null.
    /// </summary>
    async Task<bool> HasConnection()
    {
      var shouldReject = !IsInitialized;
      if(shouldReject)
      {
        shouldReject = !await StartServices();
      }

      if(shouldReject || _geofenceClient == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Turns geofencing and common status codes into log text; any other int falls to the generic
    /// message.
    /// </summary>
    public static string GetErrorFromCode(int code)
    {
      switch (code)
      {
        // Public
        case (1000):
          return $"ERROR CODE ({code}): Geofence not available on this device. Location services may be disabled or restricted.";
        case (1001):
          return $"ERROR CODE ({code}): Too many geofences currently running.";
        case (1002):
          return $"ERROR CODE ({code}): Too many pending intents.";

        // Status codes
        case (17):
          return $"ERROR CODE ({code}): The client attempted to call a method from an API that failed to connect.";
        case (16):
          return $"ERROR CODE ({code}): The result was canceled either due to client disconnect or PendingResult.cancel().";
        case (10):
          return $"ERROR CODE ({code}): The application is misconfigured.";
        case (14):
          return $"ERROR CODE ({code}): A blocking call was interrupted while waiting and did not run to completion.";
        case (6):
          return $"ERROR CODE ({code}): Completing the operation requires some form of resolution.";
        case (7):
          return $"ERROR CODE ({code}): A network error occurred.";
        case (13):
          return $"ERROR CODE ({code}): The operation failed with no more detailed information.";
        case (1005):
          return $"ERROR CODE ({code}): The app has been adding Geofences too frequently.";

        default:
          return $"ERROR CODE ({code}): An unkown error occurred while handling geofence action.";
      }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Stops background location updates and disposes the provider client; the geofencing client
    /// and the registered fences are left as they are.
    /// </summary>
    public void Dispose()
    {
      _locationProviderClient?.RemoveLocationUpdates(_pendingIntent);
      _locationProviderClient?.Dispose();
    }

    /// <summary>
    /// Releases only while the count is 0, because SemaphoreSlim created with one argument has no
    /// effective maximum and the outer catch blocks can run after an inner path has already
    /// released.
    /// </summary>
    void ReleaseSemaphore()
    {
      if(_semaphore.CurrentCount == 0)
      {
        _semaphore.Release();
      }
    }

    #endregion

    (bool, bool) CheckStatus()
    {
      // Check if Android OS has given permissions
      bool isPermitted = ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation) == Permission.Granted;

      // From API 29 background location is a separate permission; here it must be granted in
      // addition to fine location.
      if ((int)Build.VERSION.SdkInt >= 29)
      {
        isPermitted &= ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessBackgroundLocation) == Permission.Granted;
      }

      // Check if location services are enabled
      LocationManager manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
      // Location counts as enabled when either the GPS or the network provider is on.
      var geoLocEnabled = new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider }.Any(provider => manager.IsProviderEnabled(provider));

      return (isPermitted, geoLocEnabled);
    }
  }
}
