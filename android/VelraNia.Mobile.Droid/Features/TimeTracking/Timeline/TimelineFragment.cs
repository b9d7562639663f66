/*
 * Hosts the timeline screen: a Google map above a RecyclerView of job rows, with a back button and
 * a progress bar. Taps from the adapter and the back button go into Rx subjects, which the
 * fragment exposes as observables for whoever drives ITimelineView. That driver in turn calls
 * LoadData, SelectFirstItem, SetLocationOnMap, DrawPathLine and the show and hide methods. The map
 * is requested asynchronously in SetupMap, and MapReady fires once OnMapReady has stored it, so
 * map calls must come after that signal. Most view changes are posted to the UI thread, so these
 * methods can be called from other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Views;
using Android.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Timeline;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;

using GpsTrakItem = VelraNia.Mobile.UI.TimeTracking.Timeline.GpsTrakItem;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    public class TimelineFragment : DrivenFragment, ITimelineView, IOnMapReadyCallback
    {
        /// <summary>
        /// Each subject is created once per fragment and handed to the adapter, so taps inside rows
        /// come out through the observables below.
        /// </summary>
        private readonly Subject<TimelineDataItem> _itemTapSub = new Subject<TimelineDataItem>();
        private readonly Subject<TimelineDataItem> _gpsTrakSectionTapSub = new Subject<TimelineDataItem>();
        private readonly Subject<GpsTrakItem> _gpsTrakItemTapSub = new Subject<GpsTrakItem>();
        private readonly Subject<object> _backTapSub = new Subject<object>();
        private readonly Subject<object> _himltTapSub = new Subject<object>();
        /// <summary>
        /// Emits true once, when the map arrives; a plain Subject does not replay, so subscribers
        /// added later miss it.
        /// </summary>
        private readonly Subject<bool> _mapReadySub = new Subject<bool>();

        public IObservable<TimelineDataItem> ItemTapped => _itemTapSub;
        public IObservable<TimelineDataItem> GpsTrakSectionTapped => _gpsTrakSectionTapSub;
        public IObservable<GpsTrakItem> GpsTrakItemTapped => _gpsTrakItemTapSub;
        public IObservable<object> BackTapped => _backTapSub;
        public IObservable<object> HIMLTTapped => _himltTapSub;
        public IObservable <bool> MapReady => _mapReadySub;

        private GoogleMap _map;
        private Marker _marker;
        private Circle _accuracyCircle;
        private Android.Gms.Maps.Model.Polyline _polyLine;
        private FrameLayout _locationMissingFrame;
        private FrameLayout _mapFrame;
        private ProgressBar _progressBar;
        private Google.Android.Material.FloatingActionButton.FloatingActionButton _backButton;
        private AndroidX.AppCompat.App.ActionBar _actionBar;
        /// <summary>
        /// Zoom used when centring on a location. It starts at 15, and OnCameraChange overwrites it
        /// after a location is shown. If the user then zooms to 18, the next SetLocationOnMap also
        /// uses 18.
        /// </summary>
        private float _zoomLevel = 15;
        private TimelineRecyclerAdapter _adapter;


        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnCreate and read by PushHIMLTView.
        /// </summary>
        [Inject]
        private IViewFactory ViewFactory { get; set; }

        #region Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ServiceInjector.InjectProperties(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.fragment_timeline_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // Requires an AppCompatActivity host; its support action bar is hidden while this
            // screen is resumed and shown again on stop.
            var activity = Activity as AndroidX.AppCompat.App.AppCompatActivity;
            _actionBar = activity.SupportActionBar;

            _locationMissingFrame = view.FindViewById<FrameLayout>(Resource.Id.timeline_location_missing_map_layout);
            _mapFrame = view.FindViewById<FrameLayout>(Resource.Id.timeline_map_frame);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.timeline_progress_bar);
            _backButton = view.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.timeline_back_button);
            // Back taps are only published; no navigation happens here.
            _backButton.SetOnClickListener(new OnClickListener(v => _backTapSub.OnNext(this)));

            // Until OnMapReady runs, _map stays null and none of the map methods can be used.
            SetupMap();

            // The adapter receives the tap subjects plus a RemovePolylines callback, so it can
            // publish row taps and clear the drawn path.
            var recycler = view.FindViewById<RecyclerView>(Resource.Id.timeline_recycler_view);

            // Setup adapter
            _adapter = new TimelineRecyclerAdapter(_itemTapSub, _gpsTrakSectionTapSub, _gpsTrakItemTapSub, _himltTapSub) { RemovePolylines = () => RemoveExistingLines() };
            recycler.SetLayoutManager(new LinearLayoutManager(Context));

            // Setup and add divider decoration
            var divider = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context.GetDrawable(Resource.Drawable.timeline_table_divider)
            };
            recycler.AddItemDecoration(divider);

            recycler.SetAdapter(_adapter);
        }

        public override void OnStop()
        {
            // Undoes the Hide in OnResume so later screens get the action bar back.
            _actionBar.Show();

            if (_map != null)
            {
                // SetLocationOnMap attaches this handler each time it runs, so it is detached here
                // to stop zoom tracking while stopped.
                _map.CameraChange -= OnCameraChange;
            }

            base.OnStop();
        }

        public override void OnResume()
        {
            _actionBar.Hide();

            base.OnResume();
        }

        public override void OnError(string message)
        {
            // Activity is null once the fragment is detached, and the message is then dropped.
            Activity?.RunOnUiThread(() => { Android.Widget.Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        #endregion

        #region Public Methods

        public void LoadData(IReadOnlyCollection<TimelineJobItem> data)
        {
            Activity?.RunOnUiThread(() =>
            {
                // SetData replaces the rows, and NotifyDataSetChanged redraws all of them because
                // no finer change events are raised.
                _adapter.SetData(data);

                _adapter.NotifyDataSetChanged();
            });
        }

        public void SelectFirstItem()
        {
            Activity?.RunOnUiThread(() =>
            {
                // If DataItems is null, the lifted comparison null > 0 is false and nothing is
                // selected.
                if (_adapter.DataItems?.Count > 0)
                {
                    // Takes the first clock-event or GPS-track section row in Values order,
                    // skipping headers and Himlt rows.
                    var item = _adapter.DataItems.Values.FirstOrDefault(a => a.Type == CellType.ClockEvent || a.Type == CellType.GpsTrakSection);

                    if (item != null)
                    {
                        item.IsSelected = true;

                        // The literal positions treat the chosen row as position 1 and its first
                        // child as position 2, so a section selects the child and any other row
                        // selects itself.
                        if (item.Type == CellType.GpsTrakSection)
                        {
                            var section = item as GpsTrakSectionDataItem;
                            // Items[0] needs the section to hold at least one GPS-track point; an
                            // empty section throws here.
                            section.State = SectionState.Expanded;

                            // Select first GPSTRAK child
                            section.Items[0].IsSelected = true;

                            // Add the GPSTRAK children
                            _adapter.AddSectionItems(section, 2);

                            _adapter.CurrentSection = section;

                            // DrawPathLine posts again to the UI thread, so it runs after this
                            // block ends and needs _map already set.
                            DrawPathLine(section.DataItem);

                            _adapter.SelectedPosition = 2;
                        }
                        else
                        {
                            _adapter.SelectedPosition = 1;
                        }

                        _adapter.NotifyDataSetChanged();
                    }
                }
            });
        }

        #endregion

        #region ITimelineItemView

        public void SetLocationOnMap(VelraNia.Mobile.Domain.ClockEventLocation location)
        {
            // Options are built on the caller's thread and only applied to the map inside
            // RunOnUiThread.
            var eventLocation = new LatLng(location.Latitude, location.Longitude);
            var mapUpdate = CameraUpdateFactory.NewLatLngZoom(eventLocation, _zoomLevel);
            var markerColor = new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.timeline_map_marker));
            var accuracyColor = markerColor;
            // Color is a struct, so this changes only the copy. Alpha 50 of 255 is about 20%
            // opaque, which fills the accuracy circle while the full colour draws its edge.
            accuracyColor.A = 50;
            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(eventLocation);
            // The default pin takes only a hue, so the configured colour loses its saturation and
            // brightness on the marker.
            markerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker(markerColor.GetHue()));

            CircleOptions circle = null;

            // Accuracy of zero or less draws no circle, and because the old circle is removed
            // below, no circle shows for that location.
            if (location.Accuracy > 0)
            {
                // Radius is in metres, so an accuracy of 30 gives a 30 m circle.
                circle = new CircleOptions()
                                .InvokeCenter(eventLocation)
                                .InvokeRadius(location.Accuracy)
                                .InvokeStrokeWidth(5)
                                .InvokeStrokeColor((int)markerColor)
                                .InvokeFillColor((int)accuracyColor);
            }
            Activity?.RunOnUiThread(() =>
            {
                // Clearing the previous marker and circle first keeps a single location on the
                // map.
                _marker?.Remove();
                _accuracyCircle?.Remove();

                _locationMissingFrame.Visibility = ViewStates.Gone;
                _mapFrame.Visibility = ViewStates.Visible;

                // Requires OnMapReady to have run, since _map is used without a null check.
                _marker = _map.AddMarker(markerOptions);

                if (circle != null)
                {
                    _accuracyCircle = _map.AddCircle(circle);
                }

                // MoveCamera jumps without animation, using the zoom remembered in _zoomLevel.
                _map.MoveCamera(mapUpdate);

                // We need to register to resubscribe to the event
                _map.CameraChange -= OnCameraChange;
                // Removing before adding keeps one subscription however often a location is set,
                // and restores it after OnStop removed it.
                _map.CameraChange += OnCameraChange;
            });
        }

        #endregion

        #region IOnMapReadyCallback

        public void OnMapReady(GoogleMap googleMap)
        {
            _map = googleMap;

            _map.UiSettings.ZoomControlsEnabled = true;
            _map.UiSettings.ZoomGesturesEnabled = true;
            _map.UiSettings.ScrollGesturesEnabled = true;
            _map.UiSettings.CompassEnabled = true;
            _map.UiSettings.IndoorLevelPickerEnabled = true;
            _map.UiSettings.MyLocationButtonEnabled = true;
            _map.UiSettings.MapToolbarEnabled = false;

            // Tells the driver that calls such as SetLocationOnMap and DrawPathLine can now reach
            // the map.
            _mapReadySub.OnNext(true);
        }

        #endregion

        #region Private Methods

        public void DrawPathLine(TimelineDataItem sectionItem)
        {
            // Activity is used without a null check here and in the methods below, so these need
            // the fragment to be attached.
            Activity.RunOnUiThread(() =>
            {
                // Only one path is kept; drawing a section replaces the previous line.
                _polyLine?.Remove();

                var polylineOptions = new PolylineOptions();
                var lineColor = ContextCompat.GetColor(Context, Resource.Color.timeline_gpstrak_path_line);

                foreach (var item in sectionItem.GpsTrakItems)
                {
                    polylineOptions.Add(new LatLng(item.Location.Latitude, item.Location.Longitude));
                    // The colour is the same on every pass, so the whole line has one colour;
                    // points are joined in GpsTrakItems order.
                    polylineOptions.InvokeColor(lineColor);
                }

                // An empty GpsTrakItems still adds a polyline with no points, which draws nothing.
                _polyLine = _map.AddPolyline(polylineOptions);
            });
        }

        public void ShowLocationMissingView()
        {
            Activity.RunOnUiThread(() =>
            {
                // Swaps the map for the missing-location placeholder; SetLocationOnMap swaps them
                // back.
                _locationMissingFrame.Visibility = ViewStates.Visible;
                _mapFrame.Visibility = ViewStates.Gone;
            });
        }

        public void ShowLoading()
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Visible; });
        }

        public void HideLoading()
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Gone; });
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public void PushHIMLTView()
        {
            // ViewFactory resolves IHIMLTView, which TimelineModule registers as HIMLTFragment;
            // the as cast yields null for any other implementation.
            var fragment = ViewFactory.GetView<VelraNia.Mobile.UI.TimeTracking.Timeline.IHIMLTView>() as HIMLTFragment;
            NavigationHelper.Push(fragment, "himlt_view", "");
        }

        private void SetupMap()
        {
            // The map fragment is created in code and placed into the map frame as a child
            // fragment, so its lifecycle follows this fragment.
            var mapFragment = new SupportMapFragment().JavaCast<AndroidX.Fragment.App.Fragment>();

            ChildFragmentManager.BeginTransaction()
                                .Replace(Resource.Id.timeline_map_frame, mapFragment)
                                .Commit();

            // The callback target is this fragment, so OnMapReady receives the map.
            mapFragment.JavaCast<SupportMapFragment>().GetMapAsync(this);
        }

        private void RemoveExistingLines()
        {
            // Clears the drawn path; the adapter reaches this through its RemovePolylines
            // callback.
            _polyLine?.Remove();
        }

        private void OnCameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            // Only zoom is remembered; the next SetLocationOnMap recentres on its own point at
            // this zoom.
            _zoomLevel = e.Position.Zoom;
        }

        #endregion
    }
}
