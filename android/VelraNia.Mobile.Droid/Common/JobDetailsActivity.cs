/*
 * Shows one job's details over a Google map. The job id arrives in the launching intent, the map
 * fragment is added, and once the map is ready the activity centres on the device location and
 * asks a JobDetailsViewDriver to load the job. The activity implements IJobDetailsView, and its
 * members are where the job text, attachments, geocoded locations and selected index are set.
 * Geocoded results become map markers, kept in a dictionary keyed by display order; each camera
 * animation to the selected marker ends in OnFinish, which moves the open info window. A bottom
 * sheet holds the details and attachments, and tapped attachments open once any storage
 * permissions are granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.Views;
using FFImageLoading;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using Java.Lang;
using Picasso = Square.Picasso.Picasso;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Portrait-only activity that is also the callback for its own map, clicks, camera animations
    /// and attachment taps, so most events land on the explicit interface methods below.
    /// </summary>
    [Android.App.Activity(Label = "JobDetailsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class JobDetailsActivity : AppCompatActivity, IJobDetailsView, IOnMapReadyCallback, View.IOnClickListener, GoogleMap.ICancelableCallback, IAttachmentTappedListener
    {
        /// <summary>
        /// Tag under which the SupportMapFragment is placed into the Resource.Id.map container.
        /// </summary>
        private const string MapFragmentTag = "map";
        /// <summary>
        /// Intent extra key shared by CreateIntent and OnCreate; the two must stay in sync or
        /// OnCreate reads the -1 default.
        /// </summary>
        private const string JobIdKey = "job-id";
        /// <summary>
        /// Zoom used both for the initial device-location camera and for every marker animation in
        /// ShowMarker.
        /// </summary>
        private const float MapZoomLevel = 10f;

        /// <summary>
        /// Builds the intent form this activity reads: a jobId int extra under JobIdKey. Starting
        /// the activity with a bare intent leaves the id at -1.
        /// </summary>
        public static Intent CreateIntent(Context context, int jobId)
        {
            var intent = new Intent(context, typeof(JobDetailsActivity));

            intent.PutExtra(JobIdKey, jobId);

            return intent;
        }

        /// <summary>
        /// Emits this activity once and completes.
        /// </summary>
        public IObservable<IView> ViewReady => Observable.Return(this);
        /// <summary>
        /// Completes without emitting any value.
        /// </summary>
        public IObservable<bool> IsVisible => Observable.Empty<bool>();

        private JobDetailsViewDriver _driver;
        private int _jobId;
        /// <summary>
        /// Key into _geocodeResults for the selected marker; it is set through
        /// IJobDetailsView.CurrentLocationIndex and read by the FAB click and by OnFinish.
        /// </summary>
        private int _currentLocationIndex;
        private ProgressBar _progress;
        private GoogleMap _googleMap;
        /// <summary>
        /// Maps display position (0, 1, 2…) to a marker and its geocode result. OnLocationsLoaded
        /// replaces it wholesale, and its count drives the FAB and the location switcher.
        /// </summary>
        private Dictionary<int, MarkerResult> _geocodeResults = new Dictionary<int, MarkerResult>();
        private View _bottomSheet;
        private View _noAddressView;
        private View _locationsLayout;
        private BottomSheetBehavior _bottomSheetBehavior;
        private TextView _bottomSheetArrow;
        private AppCompatButton _prevLocation, _nextLocation;
        private TextView _noAddressLabel, _locationCount;
        private FloatingActionButton _fab;
        private AttachmentsAdapter _attachmentsAdapter;
        private TextView _name, _number, _description, _street, _cityStateZip, _multipleLocationsWarningBtn;
        /// <summary>
        /// Holds the attachment tapped while a permission request is in flight, so the permission
        /// callback can open it afterwards.
        /// </summary>
        private AttachmentModel _pendingAttachmentToView;
        private bool _hasJobAddress;
        private AndroidX.Activity.Result.ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        /// <summary>
        /// Kept in a field so the same instance can be removed from the bottom sheet before Finish.
        /// </summary>
        private BottomSheetCallback _bottomSheetCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Injection runs first so that _locationService and _attachmentService are set before
            // OnMapReady or an attachment tap uses them.
            ServiceInjector.InjectProperties(this);
            // Window features must be requested before SetContentView, so these two calls cannot
            // be swapped.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.activity_job_details);

            // -1 marks an intent without the job-id extra; it is passed unchanged to LoadForJobId.
            _jobId = Intent.GetIntExtra(JobIdKey, -1);
            _progress = FindViewById<ProgressBar>(Resource.Id.progress);
            _locationCount = FindViewById<TextView>(Resource.Id.location_count);
            _noAddressLabel = FindViewById<TextView>(Resource.Id.no_address_label);
            _name = FindViewById<TextView>(Resource.Id.name);
            _number = FindViewById<TextView>(Resource.Id.number);
            _street = FindViewById<TextView>(Resource.Id.street);
            _cityStateZip = FindViewById<TextView>(Resource.Id.city_state_zip);
            _description = FindViewById<TextView>(Resource.Id.description);
            _noAddressView = FindViewById<View>(Resource.Id.no_address);
            _locationsLayout = FindViewById<View>(Resource.Id.location_change_container);

            var attachmentsRecyclerView = FindViewById<RecyclerView>(Resource.Id.attachments);
            attachmentsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter holds only a weak reference to this listener.
            _attachmentsAdapter = new AttachmentsAdapter();
            _attachmentsAdapter.SetOnAttachmentTappedListener(this);
            attachmentsRecyclerView.SetAdapter(_attachmentsAdapter);

            _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            _fab.SetOnClickListener(this);
            // The navigation button stays hidden until OnLocationsLoaded has at least one marker
            // to navigate to.
            _fab.Hide();

            var footerBackBtn = FindViewById(Resource.Id.detail_footer_back_btn);
            footerBackBtn.SetOnClickListener(this);

            _prevLocation = FindViewById<AppCompatButton>(Resource.Id.prev_location);
            _nextLocation = FindViewById<AppCompatButton>(Resource.Id.next_location);
            _prevLocation.SetOnClickListener(this);
            _nextLocation.SetOnClickListener(this);

            _multipleLocationsWarningBtn = FindViewById<TextView>(Resource.Id.multiple_locations_btn);
            _multipleLocationsWarningBtn.SetOnClickListener(this);

            _bottomSheetArrow = FindViewById<TextView>(Resource.Id.bottom_sheet_arrow);

            _bottomSheetArrow.SetOnClickListener(this);
            _bottomSheet = FindViewById(Resource.Id.bottom_sheet);
            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheet);
            // Starts hidden; OnJobFinishedLoading slides it in once the job has loaded.
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;

            _bottomSheetCallback = new BottomSheetCallback(this);
            _bottomSheetBehavior.AddBottomSheetCallback(_bottomSheetCallback);

            // The map fragment is created in code and added under MapFragmentTag, then the same
            // instance is asked for the map asynchronously.
            var fragment = SupportMapFragment.NewInstance().JavaCast<Fragment>();

            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.map, fragment, MapFragmentTag).Commit();

            // The driver must exist before GetMapAsync, because OnMapReady calls LoadForJobId on
            // it.
            _driver = new JobDetailsViewDriver(this);

            var mapFragment = fragment.JavaCast<SupportMapFragment>();
            mapFragment.GetMapAsync(this);

            _noAddressLabel.Text = LocalizedStrings.NoJobAddressAvailable;
            _prevLocation.Text = LocalizedStrings.Prev;
            _nextLocation.Text = LocalizedStrings.Next;

            // The result of the storage-permission request launched from OnAttachmentTapped is
            // delivered to OnMultiplePermissionCallback.
            _multiplePermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
        }

        /// <summary>
        /// Opens the pending attachment only when every requested permission was granted. A null or
        /// empty result, or any denial, shows the storage-permission alert instead. When all are
        /// granted but nothing is pending, it just returns.
        /// </summary>
        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                if (_pendingAttachmentToView != null)
                {
                    _attachmentService.OpenAttachment(_pendingAttachmentToView.FileName, _pendingAttachmentToView.BlobUrl, _pendingAttachmentToView.LocalPath);
                    // Cleared so that a later grant does not reopen the same file.
                    _pendingAttachmentToView = null;
                }

                return;
            }

            Dialogs.SimpleAlert(this, LocalizedStrings.AttachmentPermission, LocalizedStrings.NeedsYourPermissionForStorageAccessToViewAttachments).Show();
        }

        /// <summary>
        /// Routes the toolbar Up button through the back dispatcher, so it behaves like the system
        /// back action.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            OnBackPressedDispatcher.OnBackPressed();
            return true;
        }

        #region IJobDetailsView

        /// <summary>
        /// Setting true hides the no-address panel and reapplies the street text. Setting false
        /// shows the no-address message, disables the map gestures through NoLocations and replaces
        /// the street line.
        /// </summary>
        bool IJobDetailsView.HasJobAddress
        {
            get => _hasJobAddress;
            set
            {
                _hasJobAddress = value;

                if (_hasJobAddress)
                {
                    _noAddressView.Visibility = ViewStates.Gone;
                    _cityStateZip.Visibility = ViewStates.Visible;
                    // Reads back _street through the interface, so it only reapplies whatever
                    // Street was set to earlier.
                    _street.Text = ((IJobDetailsView)this).Street;
                }
                else
                {
                    NoLocations(LocalizedStrings.NoJobAddressAvailable);
                    _cityStateZip.Visibility = ViewStates.Gone;
                    _street.Text = LocalizedStrings.NoAddressAvailable;
                }
            }
        }

        /// <summary>
        /// Setting the index also animates the camera to that marker; an index with no marker
        /// leaves the camera where it is.
        /// </summary>
        int IJobDetailsView.CurrentLocationIndex
        {
            get => _currentLocationIndex;
            set
            {
                _currentLocationIndex = value;
                ShowMarker(value);
            }
        }

        string IJobDetailsView.CurrentLocation
        {
            get => _locationCount.Text;
            set => _locationCount.Text = value;
        }

        bool IJobDetailsView.HasMultipleResults
        {
            // True only with two or more markers: 3 geocode results give true and 1 gives false,
            // and a null dictionary gives false. The setter does not touch the dictionary; it only
            // shows or hides the switcher and the warning.
            get => _geocodeResults?.Count > 1;
            set => ToggleMultipleLocationsView(value);
        }

        bool IJobDetailsView.ShouldShowPreviousLocationButton
        {
            get => _prevLocation.Visibility == ViewStates.Visible;
            // Invisible rather than Gone keeps the button's space, so the location label does not
            // shift when one side is hidden.
            set => _prevLocation.Visibility = value ? ViewStates.Visible : ViewStates.Invisible;
        }

        bool IJobDetailsView.ShouldShowNexLocationButton
        {
            get => _nextLocation.Visibility == ViewStates.Visible;
            set => _nextLocation.Visibility = value ? ViewStates.Visible : ViewStates.Invisible;
        }

        string IJobDetailsView.JobName
        {
            get => _name.Text;
            set => _name.Text = value;
        }

        string IJobDetailsView.JobNumber
        {
            get => _number.Text;
            set
            {
                _number.Text = value;
                // A null or whitespace number collapses the view instead of leaving an empty line.
                _number.Visibility = string.IsNullOrWhiteSpace(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        string IJobDetailsView.Street
        {
            get => _street.Text;
            set => _street.Text = value;
        }

        string IJobDetailsView.CityStateZip
        {
            get => _cityStateZip.Text;
            set => _cityStateZip.Text = value;
        }

        string IJobDetailsView.JobDescription
        {
            get => _description.Text;
            set
            {
                _description.Text = value;
                _description.Visibility = string.IsNullOrWhiteSpace(value) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        IEnumerable<AttachmentModel> IJobDetailsView.Attachments
        {
            get => _attachmentsAdapter?.Attachments;
            // A null list is replaced by an empty sequence because the adapter setter calls
            // IndexedByRow on whatever value it receives.
            set => _attachmentsAdapter.Attachments = value ?? Enumerable.Empty<AttachmentModel>();
        }

        [Inject]
        private ILocationService _locationService { get; set; }


        [Inject]
        private IAttachmentServiceV2 _attachmentService { get; set; }

        /// <summary>
        /// With an address, the progress bar stays up until the locations load or fail; without
        /// one, it is hidden here. Either way the details sheet and the footer appear.
        /// </summary>
        void IJobDetailsView.OnJobFinishedLoading(Job job)
        {
            if (job.JobAddress != null)
            {
                _driver.LoadLocations(job.JobAddress.Address);
            }
            else
            {
                _progress.Visibility = ViewStates.Gone;
            }

            _bottomSheet.SlideInFromBottom();
            FindViewById(Resource.Id.detail_footer).Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The alert's Close action detaches the bottom-sheet callback and finishes. The progress
        /// bar and sheet are hidden right away, behind the alert.
        /// </summary>
        void IJobDetailsView.OnJobFailedToLoad()
        {
            Dialogs.AlertWithContinuation(this,
                            LocalizedStrings.CouldntLoadJobDetails,
                            LocalizedStrings.SorryButThereWasAnErrorWhenTryingToLoadThisJobPressCloseToReturnToWhereYouWere,
                            () =>
                            {
                                _bottomSheetBehavior.RemoveBottomSheetCallback(_bottomSheetCallback);
                                Finish();
                            },
                            buttonText: LocalizedStrings.Close).Show();
            _progress.Visibility = ViewStates.Gone;
            _bottomSheet.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Adds one marker per geocode result, keyed in enumeration order, so 3 results give keys
        /// 0, 1 and 2 and the camera animates to key 0. It uses _googleMap, which OnMapReady sets
        /// before the job is loaded. An empty or null list shows the no-locations message instead.
        /// InvalidateOptionsMenu asks Android to rebuild the options menu.
        /// </summary>
        void IJobDetailsView.OnLocationsLoaded(IEnumerable<GeocodeResult> results)
        {
            _geocodeResults = new Dictionary<int, MarkerResult>();

            if (results.IsNullOrEmpty())
            {
                NoLocations(LocalizedStrings.NoLocationsFound);
                _fab.Hide();
            }
            else
            {
                var i = 0;

                foreach (var result in results)
                {
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetPosition(new LatLng(result.Latitude, result.Longitude));
                    markerOptions.SetTitle(result.Street);
                    // The snippet reads as "City, State Postal".
                    markerOptions.SetSnippet(result.City + ", " + result.State + " " + result.Postal);

                    var marker = _googleMap.AddMarker(markerOptions);

                    _geocodeResults.Add(i++, new MarkerResult(marker, result));
                }

                ShowMarker(0);
                _fab.Show();

                InvalidateOptionsMenu();
            }

            _progress.Visibility = ViewStates.Gone;
        }

        void IJobDetailsView.OnLocationsFailedToLoad()
        {
            NoLocations(LocalizedStrings.CouldntObtainLocations);
            _progress.Visibility = ViewStates.Gone;
        }

        void IView.OnError(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        #endregion

        #region IOnMapReadyCallback

        /// <summary>
        /// Assigns _googleMap first, then waits for the device location, then loads the job, so the
        /// job and its markers are only requested after the map exists. If the location lookup
        /// reports an error, the camera stays at its default position.
        /// </summary>
        async void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            _googleMap = googleMap;

            googleMap.UiSettings.ZoomGesturesEnabled = true;
            googleMap.UiSettings.TiltGesturesEnabled = true;
            googleMap.UiSettings.ScrollGesturesEnabled = true;
            googleMap.UiSettings.RotateGesturesEnabled = true;
            googleMap.UiSettings.CompassEnabled = true;

            var location = await _locationService.GetPresentLocation(4);

            if (!location.HasError)
            {
                var latLng = new LatLng(location.Latitude, location.Longitude);
                // MoveCamera jumps without animation and passes no callback, so OnFinish is not
                // triggered here.
                _googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latLng, MapZoomLevel));
            }

            // Loading starts only here, so every view update that touches the map comes after
            // _googleMap is assigned.
            await _driver.LoadForJobId(_jobId);
        }

        #endregion

        /// <summary>
        /// A cancelled marker animation leaves the info windows as they were.
        /// </summary>
        void GoogleMap.ICancelableCallback.OnCancel()
        {
            //NO-OP
        }

        void GoogleMap.ICancelableCallback.OnFinish()
        {
            //We need to show the marker after animation completes since we can't add two info windows at once with the same markers.
            //Since the we're doing marker animation sometimes it'll hide the top info window so we're making sure it can't be fully
            //seen first
            if (!_geocodeResults.IsNullOrEmpty())
            {
                // Collects every marker whose info window is open, skipping null entries.
                var markersToHide = _geocodeResults.Where(a => a.Value != null && a.Value.Marker != null && a.Value.Marker.IsInfoWindowShown).Select(a => a.Value.Marker);

                foreach (var marker in markersToHide)
                {
                    marker.HideInfoWindow();
                }

                // If the current index has no marker, no info window is shown.
                if (_geocodeResults.TryGetValue(_currentLocationIndex, out var markerResult))
                {
                    markerResult.Marker.ShowInfoWindow();
                }
            }
        }

        /// <summary>
        /// Dispatches by view id. The same handler serves the sheet arrow, the FAB, Prev and Next,
        /// the footer back button and the multiple-locations warning.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            if (v.Id == Resource.Id.bottom_sheet_arrow)
            {
                ToggleBottomSheetState();
            }
            else if (v.Id == Resource.Id.fab)
            {
                // Navigation is requested only for a selected index that has a marker; otherwise
                // the tap is ignored.
                if (_geocodeResults.IsNullOrEmpty() || !_geocodeResults.ContainsKey(_currentLocationIndex))
                {
                    return;
                }

                _driver.NavigationRequested(_geocodeResults[_currentLocationIndex].Location);
            }
            else if (v.Id == Resource.Id.prev_location)
            {
                // Passes a step of -1 or +1 to the driver; this handler does not change
                // _currentLocationIndex itself.
                _driver.ChangeLocation(-1);
            }
            else if (v.Id == Resource.Id.next_location)
            {
                _driver.ChangeLocation(1);
            }
            else if (v.Id == Resource.Id.detail_footer_back_btn)
            {
                // Same teardown as the failed-load alert: the callback is detached before Finish.
                _bottomSheetBehavior.RemoveBottomSheetCallback(_bottomSheetCallback);
                Finish();
            }
            else if (v.Id == Resource.Id.multiple_locations_btn)
            {
                ShowWarning();
            }
        }

        /// <summary>
        /// Looks up the switcher container each time; it is the same view as _locationsLayout. The
        /// visibility checks keep the slide and fade animations from replaying when the state is
        /// unchanged.
        /// </summary>
        private void ToggleMultipleLocationsView(bool isShown)
        {
            var view = FindViewById(Resource.Id.location_change_container);

            if (isShown)
            {
                if (view.Visibility != ViewStates.Visible)
                {
                    view.SlideInFromTop();
                }

                if (_multipleLocationsWarningBtn.Visibility != ViewStates.Visible)
                {
                    _multipleLocationsWarningBtn.FadeIn(1000, 100);
                }
            }
            else
            {
                if (view.Visibility != ViewStates.Gone)
                {
                    view.SlideOutToTopGone();
                }

                if (_multipleLocationsWarningBtn.Visibility == ViewStates.Visible)
                {
                    _multipleLocationsWarningBtn.FadeOutGone();
                }
            }
        }

        /// <summary>
        /// Animates over 1000 ms with this activity as the callback, so OnFinish then moves the
        /// info window to the selected marker. It does nothing when there are no markers or the
        /// index has no entry.
        /// </summary>
        private void ShowMarker(int index)
        {
            if (!_geocodeResults.IsNullOrEmpty() && _geocodeResults.TryGetValue(index, out var result))
            {
                _googleMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(result.Marker.Position, MapZoomLevel), 1000, this);
            }
        }

        /// <summary>
        /// Shows the given message in the no-address panel, hides the FAB and freezes the map by
        /// turning off each gesture enabled in OnMapReady. It needs _googleMap to be set.
        /// </summary>
        private void NoLocations(string message)
        {
            _noAddressLabel.Text = message;
            _noAddressView.FadeIn(1000, 100);

            _fab.Hide();

            _googleMap.UiSettings.ZoomGesturesEnabled = false;
            _googleMap.UiSettings.TiltGesturesEnabled = false;
            _googleMap.UiSettings.ScrollGesturesEnabled = false;
            _googleMap.UiSettings.RotateGesturesEnabled = false;
            _googleMap.UiSettings.CompassEnabled = false;
        }

        /// <summary>
        /// Any state other than expanded, including collapsed, dragging or hidden, expands the
        /// sheet; only expanded collapses it.
        /// </summary>
        private void ToggleBottomSheetState()
        {
            if (_bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded)
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
            }
            else
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
            }
        }

        /// <summary>
        /// The FAB is only grown back on collapse when at least one marker exists.
        /// </summary>
        private bool ShouldShowFabOnBottomSheetCollapse()
        {
            return !_geocodeResults.IsNullOrEmpty();
        }

        /// <summary>
        /// Dismissing the warning also fades the warning button out and sets it to gone.
        /// </summary>
        private void ShowWarning()
        {
            Dialogs.AlertWithContinuation(this,
                LocalizedStrings.MultipleLocationsReceived,
                LocalizedStrings.HasReceivedMultipleLocationsFromThisJobsAddressPleaseMakeSureYouHaveTheDesiredLocationSelectedPriorToRequestingNavigationWeDontWantYouToGetLost,
                () => _multipleLocationsWarningBtn.FadeOutGone()).Show();
        }

        /// <summary>
        /// A non-empty list from the permission check counts as permissions still needed: the
        /// attachment is parked, the request is launched, and opening resumes in
        /// OnMultiplePermissionCallback. Otherwise a toast is shown and the attachment opens at
        /// once.
        /// </summary>
        void IAttachmentTappedListener.OnAttachmentTapped(AttachmentModel attachmentModel)
        {
            var permissions = PermissionHelper.CheckSelfExternalFilePermissions(this);

            if (!permissions.IsNullOrEmpty())
            {
                _pendingAttachmentToView = attachmentModel;
                _multiplePermissionActivityResultLauncher.Launch(permissions.ToArray());

                return;
            }

            Toast.MakeText(this, LocalizedStrings.OpeningDotDotDot, ToastLength.Long).Show();

            _attachmentService.OpenAttachment(attachmentModel.FileName, attachmentModel.BlobUrl, attachmentModel.LocalPath);
        }

        /// <summary>
        /// Pairs a map marker with the geocode result it came from, so a selected index yields both
        /// the marker to animate and the location to navigate to.
        /// </summary>
        public class MarkerResult
        {
            public Marker Marker { get; }
            public GeocodeResult Location { get; }

            public MarkerResult(Marker marker, GeocodeResult location)
            {
                Marker = marker;
                Location = location;
            }
        }

        /// <summary>
        /// Reacts to sheet drags and state changes. It reaches the activity through a weak
        /// reference, so the sheet behaviour does not keep the activity alive.
        /// </summary>
        private class BottomSheetCallback : BottomSheetBehavior.BottomSheetCallback
        {
            private WeakReference<JobDetailsActivity> _jobDetailsActivityWeak;

            public BottomSheetCallback(JobDetailsActivity parent)
            {
                _jobDetailsActivityWeak = new WeakReference<JobDetailsActivity>(parent);
            }

            public override void OnSlide(View bottomSheet, float slideOffset)
            {
                if (_jobDetailsActivityWeak == null)
                {
                    return;
                }

                if (_jobDetailsActivityWeak.TryGetTarget(out var parent))
                {
                    // Rotates the arrow with the slide: offset 0 gives 0°, 0.5 gives 90° and 1
                    // (expanded) gives 180°. Negative offsets toward hidden rotate it the other
                    // way.
                    parent._bottomSheetArrow.Rotation = slideOffset * 180; 
                }
            }

            public override void OnStateChanged(View bottomSheet, int newState)
            {
                if (_jobDetailsActivityWeak == null)
                {
                    return;
                }

                if(_jobDetailsActivityWeak.TryGetTarget(out var parent))
                {
                    // On collapse the FAB grows back and, with two or more markers, the location
                    // switcher slides in. Any other state shrinks the FAB to zero scale and slides
                    // the switcher out.
                    if (newState == BottomSheetBehavior.StateCollapsed)
                    {
                        if (parent.ShouldShowFabOnBottomSheetCollapse())
                        {
                            parent._fab.Animate().ScaleX(1).ScaleY(1).SetDuration(300).Start();
                        }

                        if (parent._geocodeResults.Count > 1 && parent._locationsLayout.Visibility != ViewStates.Visible)
                        {
                            parent._locationsLayout.SlideInFromTop();
                        }
                    }
                    else
                    {
                        parent._fab.Animate().ScaleY(0).ScaleX(0).SetDuration(300).Start();

                        if (parent._locationsLayout.Visibility == ViewStates.Visible)
                        {
                            parent._locationsLayout.SlideOutToTopGone();
                        }
                    }
                }
            }

            /// <summary>
            /// After the base dispose, clears and drops the weak reference, but only while its
            /// target is still alive.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                
                if(_jobDetailsActivityWeak != null && _jobDetailsActivityWeak.TryGetTarget(out var parent) && parent != null )
                {
                    _jobDetailsActivityWeak.SetTarget(null);
                    _jobDetailsActivityWeak = null;
                }
            }
        }
    }

    /// <summary>
    /// Set on an AppBarLayout behaviour to refuse user drags on the bar.
    /// </summary>
    public class MapDragBehaviorCallback : AppBarLayout.Behavior.DragCallback
    {
        public override bool CanDrag(Java.Lang.Object @object)
        {
            //This will prevent user from dragging the Appbar down manually.
            //We want the drag down to happen via BottomSheet only
            return false;
        }
    }

    /// <summary>
    /// Lists attachments with a thumbnail, a name and a size, and reports taps to a weakly held
    /// listener.
    /// </summary>
    public class AttachmentsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keyed by row position. OnBindViewHolder looks rows up by position, so the keys must run
        /// from 0 to Count-1.
        /// </summary>
        private Dictionary<int, AttachmentModel> _attachments = new Dictionary<int, AttachmentModel>();
        private WeakReference<IAttachmentTappedListener> _listener;

        public override int ItemCount => _attachments.Count;
        public IEnumerable<AttachmentModel> Attachments
        {
            // The getter falls back to an empty sequence only if the dictionary is null; the
            // setter needs a non-null sequence.
            get => _attachments?.Values ?? Enumerable.Empty<AttachmentModel>();
            set
            {
                _attachments = value.IndexedByRow();
                
                NotifyDataSetChanged();
            }
        }
        
        /// <summary>
        /// Reuses the existing weak reference when there is one, so only one listener is held at a
        /// time.
        /// </summary>
        public void SetOnAttachmentTappedListener(IAttachmentTappedListener attachmentTappedListener)
        {
            if (_listener == null)
            {
                _listener = new WeakReference<IAttachmentTappedListener>(attachmentTappedListener);
            }
            else
            {
                _listener.SetTarget(attachmentTappedListener);
            }
        }
        
        /// <summary>
        /// Images load from their URL and other file types load a type icon. Both use the same
        /// placeholder and are cropped to fit.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder) holder;
            var attachmentModel = _attachments[position];


            if(attachmentModel.FileType == Storage.FileContentType.FileType.Image)
            {
                Picasso.Get().Load(attachmentModel.ImageUrl).Placeholder(Resource.Drawable.loading_empty_small).Fit().CenterCrop() .Into(viewHolder.Image);
            }
            else
            {
                var icon = Utils.GetThumbnailImageResource(attachmentModel.FileType);
                Picasso.Get().Load(icon).Placeholder(Resource.Drawable.loading_empty_small).Fit().CenterCrop().Into(viewHolder.Image);
            }

            viewHolder.Name.Text = attachmentModel.FileName;
            viewHolder.Size.Text = attachmentModel.SizeBytes.GetSizeString();

            // A new click listener is set on each bind and captures this row's model, so recycled
            // views report the item they now show.
            viewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
            {
                if (_listener != null && _listener.TryGetTarget(out var target))
                {
                    target.OnAttachmentTapped(attachmentModel);
                }
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflated with attachToRoot false, because RecyclerView attaches item views itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.attachments_item, parent, false);

            return new ViewHolder(itemView);
        }
        
        /// <summary>
        /// Caches the three child views of one attachments_item row.
        /// </summary>
        private class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageView Image { get; }
            public TextView Name { get; }
            public TextView Size { get; }

            public ViewHolder(View v) : base(v)
            {
                Image = v.FindViewById<ImageView>(Resource.Id.attachment_image);
                Name = v.FindViewById<TextView>(Resource.Id.attachment_name);
                Size = v.FindViewById<TextView>(Resource.Id.attachment_size);
            }
        }
    }
}
