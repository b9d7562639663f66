// Stand-in for the Android host: Google Play services (Android.Gms: Common, Location with geofencing, Maps). Play
// services are available; the fused location is LocationManager.CurrentLocation (set by the device program); geofences
// are kept and GeofencingClient.Trigger delivers a transition through the app's pending intent; a map keeps its markers,
// circles and lines but draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;

namespace Android.Gms.Common
{
	using Android.App;

	public static class ConnectionResult
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		/// <summary>
		/// Always Success here, whereas Play services reports the device's actual state (missing,
		/// disabled, update required).
		/// </summary>
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
		public bool IsUserResolvableError(int errorCode) => false;
		public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";

		public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
		{
			return new AlertDialog.Builder(activity).SetMessage(GetErrorString(errorCode)).Create();
		}
	}
}

namespace Android.Gms.Common.Apis
{
	public static class CommonStatusCodes
	{
		public const int ResolutionRequired = 6;
		public const int NetworkError = 7;
		public const int Error = 13;
		public const int Interrupted = 14;
		public const int Canceled = 16;
		public const int ApiNotConnected = 17;
		public const int DeveloperError = 10;
	}

	public class ApiException : Exception
	{
		public ApiException(int statusCode, string message) : base(message) { StatusCode = statusCode; }

		public int StatusCode { get; }
	}
}

namespace Android.Gms.Location
{
	public interface IGeofence
	{
		string RequestId { get; }
	}

	public static class Geofence
	{
		public const int GeofenceTransitionEnter = 1;
		public const int GeofenceTransitionExit = 2;
		public const int GeofenceTransitionDwell = 4;
		public const long NeverExpire = -1;
	}

	public class GeofenceBuilder : Java.Lang.Object
	{
		private readonly StoredGeofence _geofence = new StoredGeofence();

		public GeofenceBuilder SetRequestId(string requestId) { _geofence.RequestId = requestId; return this; }
		public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius) { _geofence.Latitude = latitude; _geofence.Longitude = longitude; _geofence.Radius = radius; return this; }
		public GeofenceBuilder SetExpirationDuration(long durationMillis) => this;
		public GeofenceBuilder SetLoiteringDelay(int loiteringDelayMs) => this;
		public GeofenceBuilder SetNotificationResponsiveness(int notificationResponsivenessMs) => this;
		public GeofenceBuilder SetTransitionTypes(int transitionTypes) { _geofence.TransitionTypes = transitionTypes; return this; }
		/// <summary>
		/// Returns the builder's one instance without checks. Play services throws when the request
		/// id, region, transition types or expiration are unset.
		/// </summary>
		public IGeofence Build() => _geofence;
	}

	public sealed class StoredGeofence : Java.Lang.Object, IGeofence
	{
		public string RequestId { get; internal set; }
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
		public float Radius { get; internal set; }
		public int TransitionTypes { get; internal set; }
	}

	public static class GeofenceStatusCodes
	{
		public const int Success = 0;
		public const int GeofenceNotAvailable = 1000;
		public const int GeofenceTooManyGeofences = 1001;
		public const int GeofenceTooManyPendingIntents = 1002;
		public const int GeofenceRequestTooFrequent = 1005;
	}

	public class GeofencingRequest : Java.Lang.Object
	{
		public const int InitialTriggerDwell = 4;

		internal List<IGeofence> Geofences { get; } = new List<IGeofence>();

		public class Builder : Java.Lang.Object
		{
			private readonly GeofencingRequest _request = new GeofencingRequest();

			public Builder AddGeofences(IList<IGeofence> geofences) { _request.Geofences.AddRange(geofences); return this; }
			public Builder SetInitialTrigger(int initialTrigger) => this;
			public GeofencingRequest Build() => _request;
		}
	}

	/// <summary>Keeps the geofences added with their pending intent.</summary>
	public class GeofencingClient : Java.Lang.Object
	{
		private static readonly Dictionary<string, (IGeofence Geofence, PendingIntent Intent)> _geofences = new Dictionary<string, (IGeofence, PendingIntent)>();

		public static IReadOnlyList<IGeofence> Geofences { get { lock (_geofences) return _geofences.Values.Select(g => g.Geofence).ToList(); } }

		/// <summary>
		/// There is no limit and no permission check here. Play services fails with
		/// GeofenceTooManyGeofences past 100 geofences per app.
		/// </summary>
		public Task AddGeofencesAsync(GeofencingRequest request, PendingIntent pendingIntent)
		{
			lock (_geofences)
				foreach (var geofence in request.Geofences)
					_geofences[geofence.RequestId] = (geofence, pendingIntent);
			return Task.CompletedTask;
		}

		public Task RemoveGeofences(PendingIntent pendingIntent) => RemoveGeofencesAsync(pendingIntent);

		public Task RemoveGeofencesAsync(PendingIntent pendingIntent)
		{
			lock (_geofences)
				foreach (var key in _geofences.Where(g => g.Value.Intent?.RequestCode == pendingIntent?.RequestCode).Select(g => g.Key).ToList())
					_geofences.Remove(key);
			return Task.CompletedTask;
		}

		public Task RemoveGeofencesAsync(IList<string> geofenceRequestIds)
		{
			lock (_geofences)
				foreach (var id in geofenceRequestIds)
					_geofences.Remove(id);
			return Task.CompletedTask;
		}

		/// <summary>A geofence transition (Geofence.GeofenceTransition*): sent through the pending intent it was added with.</summary>
		public static bool Trigger(string requestId, int transition)
		{
			(IGeofence Geofence, PendingIntent Intent) entry;
			lock (_geofences)
				if (!_geofences.TryGetValue(requestId, out entry))
					return false;
			var fillIn = new Intent();
			fillIn.PutExtra(GeofencingEvent.TransitionExtra, transition);
			fillIn.PutExtra(GeofencingEvent.IdsExtra, new[] { requestId });
			entry.Intent.Send(AndroidHost.Application, 0, fillIn);
			return true;
		}
	}

	public class GeofencingEvent : Java.Lang.Object
	{
		internal const string TransitionExtra = "gms.geofence_transition";
		internal const string IdsExtra = "gms.geofence_ids";

		public bool HasError => false;
		public int ErrorCode => 0;
		public int GeofenceTransition { get; private set; }
		public IList<IGeofence> TriggeringGeofences { get; private set; }
		/// <summary>
		/// Read when the property is read, so it is whatever the device position is now. Play
		/// services gives the location at which the transition fired.
		/// </summary>
		public Android.Locations.Location TriggeringLocation => Android.Locations.LocationManager.CurrentLocation;

		public static GeofencingEvent FromIntent(Intent intent)
		{
			if (intent == null || !intent.HasExtra(TransitionExtra))
				return null;
			var ids = intent.GetStringArrayExtra(IdsExtra) ?? new string[0];
			var known = GeofencingClient.Geofences;
			return new GeofencingEvent
			{
				GeofenceTransition = intent.GetIntExtra(TransitionExtra, 0),
				TriggeringGeofences = known.Where(g => ids.Contains(g.RequestId)).ToList(),
			};
		}
	}

	public class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;
		public const int PriorityNoPower = 105;

		public long Interval { get; private set; }
		public int Priority { get; private set; }

		public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
		/// <summary>
		/// Ignored, as are the interval and priority. Publish sends every location to every
		/// listener, while Play services throttles by these settings.
		/// </summary>
		public LocationRequest SetFastestInterval(long millis) => this;
		public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
		public LocationRequest SetSmallestDisplacement(float smallestDisplacementMeters) => this;
	}

	public class LocationResult : Java.Lang.Object
	{
		internal const string LocationExtra = "gms.location";

		public LocationResult(IList<Android.Locations.Location> locations) { Locations = locations; }

		public IList<Android.Locations.Location> Locations { get; }
		public Android.Locations.Location LastLocation => Locations.LastOrDefault();

		public static LocationResult ExtractResult(Intent intent) => intent?.GetParcelableExtra(LocationExtra) as LocationResult;
	}

	public class LocationAvailability : Java.Lang.Object
	{
		public bool IsLocationAvailable { get; internal set; }
	}

	public class LocationCallbackResultEventArgs : EventArgs
	{
		public LocationCallbackResultEventArgs(LocationResult result) { Result = result; }
		public LocationResult Result { get; }
	}

	public class LocationCallbackAvailabilityEventArgs : EventArgs
	{
		public LocationCallbackAvailabilityEventArgs(LocationAvailability availability) { Availability = availability; }
		public LocationAvailability Availability { get; }
	}

	public class LocationCallback : Java.Lang.Object
	{
		public event EventHandler<LocationCallbackResultEventArgs> LocationResult;
		public event EventHandler<LocationCallbackAvailabilityEventArgs> LocationAvailability;

		public virtual void OnLocationResult(LocationResult result) => LocationResult?.Invoke(this, new LocationCallbackResultEventArgs(result));
		public virtual void OnLocationAvailability(LocationAvailability availability) => LocationAvailability?.Invoke(this, new LocationCallbackAvailabilityEventArgs(availability));
	}

	/// <summary>The last location is LocationManager.CurrentLocation; Publish hands a new one to the listeners.</summary>
	public class FusedLocationProviderClient : Java.Lang.Object
	{
		private static readonly List<LocationCallback> _callbacks = new List<LocationCallback>();
		private static readonly List<PendingIntent> _intents = new List<PendingIntent>();

		public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Android.Locations.LocationManager.CurrentLocation);

		/// <summary>
		/// The looper is ignored and results are posted to the main looper. Play services calls
		/// back on the looper that is passed.
		/// </summary>
		public void RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper)
		{
			lock (_callbacks)
				_callbacks.Add(callback);
		}

		public Task RequestLocationUpdatesAsync(LocationRequest request, PendingIntent callbackIntent)
		{
			lock (_intents)
				_intents.Add(callbackIntent);
			return Task.CompletedTask;
		}

		public Task RemoveLocationUpdates(LocationCallback callback)
		{
			lock (_callbacks)
				_callbacks.Remove(callback);
			return Task.CompletedTask;
		}

		public Task RemoveLocationUpdates(PendingIntent callbackIntent) => RemoveLocationUpdatesAsync(callbackIntent);

		public Task RemoveLocationUpdatesAsync(PendingIntent callbackIntent)
		{
			lock (_intents)
				_intents.RemoveAll(i => i.RequestCode == callbackIntent.RequestCode && i.Intent?.ComponentType == callbackIntent.Intent?.ComponentType);
			return Task.CompletedTask;
		}

		/// <summary>A new position of the device: becomes the last location and goes to every listener.</summary>
		public static void Publish(Android.Locations.Location location)
		{
			Android.Locations.LocationManager.CurrentLocation = location;
			var result = new LocationResult(new List<Android.Locations.Location> { location });
			List<LocationCallback> callbacks;
			lock (_callbacks)
				callbacks = _callbacks.ToList();
			foreach (var callback in callbacks)
				Looper.MainLooper.Post(() => callback.OnLocationResult(result));
			List<PendingIntent> intents;
			lock (_intents)
				intents = _intents.ToList();
			var fillIn = new Intent();
			fillIn.PutExtra(LocationResult.LocationExtra, result);
			foreach (var pending in intents)
				pending.Send(AndroidHost.Application, 0, fillIn);
		}
	}

	public static class LocationServices
	{
		public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
		public static GeofencingClient GetGeofencingClient(Context context) => new GeofencingClient();
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }

		public LatLng Target { get; }
		public float Zoom { get; }
	}

	public class BitmapDescriptor : Java.Lang.Object
	{
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor();
		public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor();
		public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor();
	}

	public class MarkerOptions : Java.Lang.Object
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }

		public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) => this;
	}

	public class Marker : Java.Lang.Object
	{
		private static int _next;

		internal Marker(MarkerOptions options, GoogleMapHolder map)
		{
			Id = "m" + System.Threading.Interlocked.Increment(ref _next);
			Position = options.Position;
			Title = options.Title;
			Snippet = options.Snippet;
			Map = map;
		}

		internal GoogleMapHolder Map { get; }
		public string Id { get; }
		public LatLng Position { get; set; }
		public string Title { get; set; }
		public string Snippet { get; set; }
		public bool IsInfoWindowShown { get; private set; }

		public void ShowInfoWindow() => IsInfoWindowShown = true;
		public void HideInfoWindow() => IsInfoWindowShown = false;
		public void Remove() => Map.Shapes.Remove(this);
	}

	public class CircleOptions : Java.Lang.Object
	{
		public LatLng Center { get; private set; }
		public double Radius { get; private set; }

		public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
		public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
		public CircleOptions InvokeFillColor(int color) => this;
		public CircleOptions InvokeStrokeColor(int color) => this;
		public CircleOptions InvokeStrokeWidth(float width) => this;
	}

	public class Circle : Java.Lang.Object
	{
		internal Circle(CircleOptions options, GoogleMapHolder map) { Center = options.Center; Radius = options.Radius; Map = map; }

		internal GoogleMapHolder Map { get; }
		public LatLng Center { get; set; }
		public double Radius { get; set; }

		public void Remove() => Map.Shapes.Remove(this);
	}

	public class PolylineOptions : Java.Lang.Object
	{
		internal List<LatLng> Points { get; } = new List<LatLng>();

		public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
		public PolylineOptions InvokeColor(int color) => this;
	}

	public class Polyline : Java.Lang.Object
	{
		internal Polyline(PolylineOptions options, GoogleMapHolder map) { Points = options.Points.ToList(); Map = map; }

		internal GoogleMapHolder Map { get; }
		public IList<LatLng> Points { get; set; }

		public void Remove() => Map.Shapes.Remove(this);
	}

	/// <summary>What a map holds (markers, circles, lines).</summary>
	public class GoogleMapHolder
	{
		public List<Java.Lang.Object> Shapes { get; } = new List<Java.Lang.Object>();
	}
}

namespace Android.Gms.Maps
{
	using Android.Gms.Maps.Model;

	public class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(LatLng target, float zoom) { Target = target; Zoom = zoom; }

		internal LatLng Target { get; }
		internal float Zoom { get; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(latLng, zoom);
	}

	public class UiSettings : Java.Lang.Object
	{
		public bool CompassEnabled { get; set; }
		public bool IndoorLevelPickerEnabled { get; set; }
		public bool MapToolbarEnabled { get; set; }
		public bool MyLocationButtonEnabled { get; set; }
		public bool RotateGesturesEnabled { get; set; }
		public bool ScrollGesturesEnabled { get; set; }
		public bool TiltGesturesEnabled { get; set; }
		public bool ZoomControlsEnabled { get; set; }
		public bool ZoomGesturesEnabled { get; set; }
	}

	/// <summary>Keeps its camera and what is drawn on it; PerformMapClick / PerformMarkerClick are a user's taps.</summary>
	public class GoogleMap : Java.Lang.Object
	{
		private IOnMapClickListener _mapClickListener;
		private IOnMarkerClickListener _markerClickListener;

		public UiSettings UiSettings { get; } = new UiSettings();
		public GoogleMapHolder Content { get; } = new GoogleMapHolder();
		public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 0);
		public bool MyLocationEnabled { get; set; }

		public event EventHandler<CameraChangeEventArgs> CameraChange;

		public Marker AddMarker(MarkerOptions options) { var marker = new Marker(options, Content); Content.Shapes.Add(marker); return marker; }
		public Circle AddCircle(CircleOptions options) { var circle = new Circle(options, Content); Content.Shapes.Add(circle); return circle; }
		public Polyline AddPolyline(PolylineOptions options) { var line = new Polyline(options, Content); Content.Shapes.Add(line); return line; }

		public void MoveCamera(CameraUpdate update) => SetCamera(update);

		/// <summary>
		/// The camera jumps and OnFinish runs before this returns, whereas Google Maps animates
		/// over durationMs and calls back afterwards.
		/// </summary>
		public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
		{
			SetCamera(update);
			callback?.OnFinish();
		}

		public void SetOnMapClickListener(IOnMapClickListener listener) => _mapClickListener = listener;
		public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClickListener = listener;

		public void PerformMapClick(LatLng point)
		{
			_mapClickListener?.OnMapClick(point);
		}

		public bool PerformMarkerClick(Marker marker)
		{
			return _markerClickListener?.OnMarkerClick(marker) == true;
		}

		private void SetCamera(CameraUpdate update)
		{
			// A zoom of 0 keeps the previous zoom here. Google Maps would move to its minimum zoom
			// instead.
			CameraPosition = new CameraPosition(update.Target, update.Zoom == 0 ? CameraPosition.Zoom : update.Zoom);
			CameraChange?.Invoke(this, new CameraChangeEventArgs(CameraPosition));
		}

		public interface ICancelableCallback
		{
			void OnCancel();
			void OnFinish();
		}

		public interface IOnMapClickListener
		{
			void OnMapClick(LatLng point);
		}

		public interface IOnMarkerClickListener
		{
			bool OnMarkerClick(Marker marker);
		}

		public class CameraChangeEventArgs : EventArgs
		{
			public CameraChangeEventArgs(CameraPosition position) { Position = position; }
			public CameraPosition Position { get; }
		}
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	/// <summary>A fragment with a blank view; GetMapAsync hands over its map on the main looper.</summary>
	public class SupportMapFragment : Fragment
	{
		private readonly GoogleMap _map = new GoogleMap();

		public SupportMapFragment() { }
		protected SupportMapFragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public static SupportMapFragment NewInstance() => new SupportMapFragment();

		public GoogleMap Map => _map;

		public void GetMapAsync(IOnMapReadyCallback callback) => Looper.MainLooper.Post(() => callback.OnMapReady(_map));

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new Android.Widget.FrameLayout(inflater.Context);
	}
}
