/*
 * Shows a map and a list of GPS points for a clock punch: an optional start punch, the tracked
 * locations and an optional end punch. SetLocations switches between the map-and-list view and a
 * no-locations message, then refills the adapter. The adapter selects the first entry and raises
 * ItemClick for it, and again for later taps on unselected rows. OnLocationListItemClicked draws
 * that point on the map, or parks it in _pendingLocation until OnMapReady delivers the map.
 * SetLocations and SetNoScroll use views found in OnViewCreated, so they must run after it.
 */
namespace VelraNia.Mobile.Droid.Common
{
    using VelraNia.Locale.DateTimeLocale;
    using VelraNia.Mobile.Droid.Helpers;
    using VelraNia.Mobile.Services.Employees;
    using VelraNia.Mobile.UI;
    using System;
    using System.Collections.Generic;
    using Android.Gms.Maps;
    using Android.Gms.Maps.Model;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Google.Android.Material.FloatingActionButton;
    using AndroidX.Core.Widget;
    using AndroidX.RecyclerView.Widget;
    using VelraNia.Mobile.Services;
    using AndroidX.Fragment.App;
    using AndroidX.Core.Content;

    public class GpsTrakLocationsFragment : Fragment, IOnMapReadyCallback
    {
        /// <summary>
        /// Filled by ServiceInjector in the constructor; only its User's DateTimeFormat is read,
        /// when a marker title is built.
        /// </summary>
        [Inject]
        private IEmployeeService _employeeService { get; set; }

        private GoogleMap _locMap;
        private RecyclerView _locationsRecyclerView;
        private LocationsAdapter _locationsAdapter;
        private Marker _currentLocationMarker;
        private Circle _currentLocationCircle;
        private TextView _message;
        private NestedSupportMapFragment _mapFragment;
        /// <summary>
        /// Latest location clicked before the map was ready. A newer click overwrites it, and
        /// OnMapReady replays it once.
        /// </summary>
        private GpsTrakLocationModel _pendingLocation;
        /// <summary>
        /// Kept so the next SetNoScroll call can unsubscribe the same delegate from the map
        /// fragment's Touched event.
        /// </summary>
        private EventHandler _mapTouchedHandler;

        /// <summary>
        /// Raised after the map has been updated for a selection, carrying the selected point.
        /// </summary>
        public event EventHandler<LocationClickedEventArgs> LocationListItemClicked;

        public GpsTrakLocationsFragment()
        {
            ServiceInjector.InjectProperties(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.view_gpstrak_locations, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _locationsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerView_locations);
            _locationsAdapter = new LocationsAdapter();
            _locationsRecyclerView.SetAdapter(_locationsAdapter);
            _locationsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            // Subscribed before any SetLocations call can fill the adapter, because filling it
            // raises ItemClick for the first entry.
            _locationsAdapter.ItemClick += OnLocationListItemClicked;
            _message = view.FindViewById<TextView>(Resource.Id.TextView_message);

            _mapFragment = ChildFragmentManager.FindFragmentById(Resource.Id.childMap).JavaCast<NestedSupportMapFragment>();
            // The map loads asynchronously and arrives through OnMapReady; until then, clicks are
            // held in _pendingLocation.
            _mapFragment.GetMapAsync(this);
            _message.Text = LocalizedStrings.LoadingLocationsDotDotDot;
         
            var gpsTrakLocationsHeader = view.FindViewById<TextView>(Resource.Id.TextView_gpsTrackLocations);
            gpsTrakLocationsHeader.Text = LocalizedStrings.GpsTrackLocations;
        }

        public void SetLocations(GpsTrakClockPunchLocationModel startLocation, GpsTrakClockPunchLocationModel endLocation, IEnumerable<GpsTrakLocationModel> locations)
        {
            //If it has any kind of location, show the map/locations list.
            if (startLocation != null || endLocation != null || !locations.IsNullOrEmpty())
            {
                // Show and Hide are committed only when the state actually changes, so repeated
                // calls with the same kind of data start no new transactions.
                if (_mapFragment.IsHidden)
                {
                    var mapFrag = _mapFragment.JavaCast<Fragment>();
                    ChildFragmentManager.BeginTransaction().Show(mapFrag).Commit();
                }

                _message.Visibility = ViewStates.Gone;
                _locationsRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                if (!_mapFragment.IsHidden)
                {
                    var mapFrag = _mapFragment.JavaCast<Fragment>();
                    ChildFragmentManager.BeginTransaction().Hide(mapFrag).Commit();
                }

                _locationsRecyclerView.Visibility = ViewStates.Gone;
                _message.Visibility = ViewStates.Visible;
                _message.Text = LocalizedStrings.NoLocationsAvailable;
            }

            // The adapter is refilled in both branches; with nothing to show, it ends up empty.
            _locationsAdapter.SetLocations(startLocation, endLocation, locations);
        }

        /// <summary>
        /// While enabled, every touch on the map asks the given NestedScrollView not to intercept
        /// touch events, so drags reach the map instead of scrolling the page. Passing false only
        /// detaches the handler.
        /// </summary>
        public void SetNoScroll(NestedScrollView scroll, bool noScrollEnabled)
        {
            void OnTouched(object sender, EventArgs args)
            {
                scroll.RequestDisallowInterceptTouchEvent(true);
            }

            // Detach any earlier handler first so repeated calls never stack subscriptions.
            if (_mapTouchedHandler != null)
                _mapFragment.Touched -= _mapTouchedHandler;
            _mapTouchedHandler = null;

            if (noScrollEnabled)
            {
                _mapTouchedHandler = OnTouched;
                _mapFragment.Touched += _mapTouchedHandler;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (_locMap != null)
            {
                _locMap.UiSettings.ScrollGesturesEnabled = true;
                _locMap.UiSettings.ZoomGesturesEnabled = true;
                _locMap.UiSettings.ZoomControlsEnabled = true;
            }
        }

        #region RecyclerViewListener

        public class LocationClickedEventArgs : EventArgs
        {
            public GpsTrakLocationModel Location { get; }

            public LocationClickedEventArgs(GpsTrakLocationModel location)
            {
                Location = location;
            }
        }

        private void OnLocationListItemClicked(object sender, GpsTrakLocationModel loc)
        {

            // With no map there is nothing to draw on yet, so the point is stored and drawn later
            // from OnMapReady. The outer event is not raised until then.
            if (_locMap == null)
            {
                _pendingLocation = loc;
                return;
            }

            // Only one marker and one accuracy circle exist at a time, so the previous selection's
            // are removed first.
            _currentLocationMarker?.Remove();
            _currentLocationCircle?.Remove();

            var employee = _employeeService.User;

            var latLng = new LatLng(loc.Latitude, loc.Longitude);
            // Timestamps marked UTC are converted to device local time before formatting; any
            // other Kind is formatted as stored. The result becomes the marker's info window
            // title.
            var time = loc.UtcTimeStamp.Kind == DateTimeKind.Utc
                ? new CSDateTimeLocale(loc.UtcTimeStamp.ToLocalTime(), employee.DateTimeFormat).MicroDateTime
                : new CSDateTimeLocale(loc.UtcTimeStamp, employee.DateTimeFormat).MicroDateTime;

            // Points without a MarkerColor fall back to the app's default blue; otherwise the
            // string goes through Color.ParseColor.
            var color = string.IsNullOrEmpty(loc.MarkerColor)
                ? new Color(ContextCompat.GetColor(Context, Resource.Color.cs_blue_default))
                : Color.ParseColor(loc.MarkerColor);

            var accuracyColor = color;
            // Alpha 50 of 255 makes the circle fill mostly transparent, while the stroke keeps the
            // full colour.
            accuracyColor.A = 50;

            var markerOption = new MarkerOptions();
            markerOption.SetPosition(latLng);
            markerOption.SetTitle(time);
            // Default markers take only a hue in degrees, so the colour's saturation and
            // brightness are dropped; pure red, for example, gives hue 0.
            markerOption.SetIcon(BitmapDescriptorFactory.DefaultMarker(color.GetHue()));

            _currentLocationMarker = _locMap.AddMarker(markerOption);

            // Accuracy is used as the circle radius in meters; zero or negative values draw no
            // circle.
            if (loc.Accuracy > 0)
            {
                var circleOption = new CircleOptions()
                    .InvokeCenter(latLng)
                    .InvokeRadius(loc.Accuracy)
                    .InvokeStrokeWidth(5)
                    .InvokeStrokeColor(color)
                    .InvokeFillColor(accuracyColor);

                _currentLocationCircle = _locMap.AddCircle(circleOption);
            }

            // The camera jumps to centre on the point without animating.
            var update = CameraUpdateFactory.NewLatLngZoom(latLng, 15.5f);
            _locMap.MoveCamera(update);

            if (_currentLocationMarker != null)
                _currentLocationMarker.ShowInfoWindow();

            // Subscribers hear about the selection only after the marker, circle and camera are in
            // place.
            LocationListItemClicked?.Invoke(this, new LocationClickedEventArgs(loc));

        }

        #endregion

        #region IOnMapReadyCallback

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            _locMap = googleMap;

            //Special case of when a response comes right away, before the Map has loaded.
            if (_pendingLocation != null)
            {
                // The handler ignores its sender, so the recycler view is passed only to fill the
                // signature.
                OnLocationListItemClicked(_locationsRecyclerView, _pendingLocation);
                _pendingLocation = null;
            }
        }

        #endregion

        /// <summary>
        /// Holds the list rows and the single selection. Selection state lives on each model's
        /// IsSelected flag, not in the adapter.
        /// </summary>
        private class LocationsAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Keyed by row position 0..Count-1, so ItemCount and the lookup by position in
            /// OnBindViewHolder stay in step.
            /// </summary>
            private Dictionary<int, GpsTrakLocationModel> _locations = new Dictionary<int, GpsTrakLocationModel>();

            public override int ItemCount => _locations.Count;

            public event EventHandler<GpsTrakLocationModel> ItemClick;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = (ViewHolder) holder;
                var loc = _locations[position];
                // Accuracy is rounded half away from zero before formatting, so 12.5 shows as 13.
                viewHolder.Accuracy.Text = string.Format(LocalizedStrings.AccurateToIntMeters, Math.Round(loc.Accuracy, 0, MidpointRounding.AwayFromZero));
                viewHolder.Time.Text = loc.Title;

                if (loc.IsSelected)
                    viewHolder.Icon.SetTextColor(viewHolder.ItemView.Context.GetResourceColor(Resource.Color.cs_blue_default));
                else
                    viewHolder.Icon.SetTextColor(viewHolder.ItemView.Context.GetResourceColor(Resource.Color.cs_gray));

                // A new listener is set on every bind so it always captures the model currently at
                // this position.
                viewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    // Tapping the row that is already selected does nothing. Otherwise ItemClick
                    // fires before any flags change; then all flags are cleared, this one is set,
                    // and every row is rebound to recolour its icon.
                    if (!loc.IsSelected)
                    {
                        ItemClick?.Invoke(this, loc);

                        foreach (var other in _locations.Values)
                        {
                            other.IsSelected = false;
                        }

                        loc.IsSelected = true;
                        NotifyDataSetChanged();
                    }
                }));

            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_gpstrak_location, parent, false);
                return new ViewHolder(view);
            }

            /// <summary>
            /// Builds a fresh dictionary in start, tracked, end order and swaps it in. For example,
            /// a start punch, two tracked points and an end punch give keys 0 to 3, with the start
            /// selected. Without a start, the first tracked point at key 0 is selected. The end
            /// punch is never selected here, so with only an end punch no ItemClick fires.
            /// </summary>
            public void SetLocations(GpsTrakClockPunchLocationModel start, GpsTrakClockPunchLocationModel end, IEnumerable<GpsTrakLocationModel> locations)
            {
                var newLocations = new Dictionary<int, GpsTrakLocationModel>();
                var index = 0;

                if (start != null)
                {
                    start.IsSelected = true;
                    newLocations.Add(index++, start);
                    ItemClick?.Invoke(this, start);
                }

                if (locations != null)
                {
                    foreach (var location in locations)
                    {
                        // index is 0 here only for the first tracked point, and only when there is
                        // no start punch.
                        if (start == null && index == 0)
                        {
                            location.IsSelected = true;
                            ItemClick?.Invoke(this, location);
                        }

                        newLocations.Add(index++, location);
                    }
                }

                if (end != null)
                {
                    // index is not advanced because the end punch is always the last entry.
                    newLocations.Add(index, end);
                }

                _locations = newLocations;
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Holds the three text views of one row, found once when the row is inflated.
            /// </summary>
            private class ViewHolder : RecyclerView.ViewHolder
            {
                public TextView Icon { get; }
                public TextView Accuracy { get; }
                public TextView Time { get; }

                public ViewHolder(View v) : base(v)
                {
                    Icon = v.FindViewById<TextView>(Resource.Id.TextView_mapMarker);
                    Accuracy = v.FindViewById<TextView>(Resource.Id.TextView_accuracy);
                    Time = v.FindViewById<TextView>(Resource.Id.TextView_time);
                }
            }
        }
    }
}
