/*
 * Shows one job's details over a Google map in a portrait, full-screen activity: name, number,
 * description, address and attachments in a bottom sheet, plus geocoded address markers the user
 * can step through and navigate to. OnCreate binds the widgets, hands the activity to a
 * JobDetailsViewDriver and requests the map asynchronously. Only when the map is ready does
 * OnMapReady center on the device location and ask the driver to load the job whose id came with
 * the launching intent. OnJobFinishedLoading asks the driver to load locations for the address,
 * and OnLocationsLoaded adds one marker per result into _geocodeResults, which the index setter,
 * camera callback, FAB and bottom-sheet callback all read. A tapped attachment opens at once when
 * storage permission is held; otherwise it waits in _pendingAttachmentToView until
 * OnRequestPermissionsResult reports the grant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid;
using SupportFragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// One click listener serves every button, and the activity itself is the map-ready callback,
    /// the camera animation callback and the attachment tap listener.
    /// </summary>
    [Activity (Label = "JobDetailsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class JobDetailsActivity : AppCompatActivity, IJobDetailsView, IOnMapReadyCallback, View.IOnClickListener, GoogleMap.ICancelableCallback, IAttachmentTappedListener
    {
        /// <summary>
        /// Tag under which OnCreate places the SupportMapFragment into the map container.
        /// </summary>
        private const string MapFragmentTag = "map";
        /// <summary>
        /// Intent extra key for the job id; CreateIntent writes it and OnCreate reads it with -1 as
        /// the default when absent.
        /// </summary>
        private const string JobIdKey = "job-id";
        /// <summary>
        /// Shared zoom for the first move to the device location and for every animation to a
        /// marker.
        /// </summary>
        private const float MapZoomLevel = 10;
        /// <summary>
        /// Request code that OnRequestPermissionsResult matches to tie the storage answer back to
        /// the pending attachment.
        /// </summary>
        private const int RequestStoragePermission = 1;
        
        /// <summary>
        /// Markers keyed by the 0-based position of each geocode result as received;
        /// OnLocationsLoaded replaces the whole dictionary, and _currentLocationIndex refers to
        /// these keys.
        /// </summary>
        private Dictionary<int, MarkerResult> _geocodeResults = new Dictionary<int, MarkerResult>();

        private JobDetailsViewDriver _driver;
        private int _jobId;
        /// <summary>
        /// Key of the selected marker in _geocodeResults; the camera's OnFinish and the FAB both
        /// read it.
        /// </summary>
        private int _currentLocationIndex;
        private bool _hasJobAddress;

        private ProgressBar _progress;
        private GoogleMap _map;
        private View _bottomSheet;
        private View _noAddressView;
        private View _mapFrame;
        private View _locationsLayout;
        private BottomSheetBehavior _bottomSheetBehavior;
        private RecyclerView _attachments;
        private AppCompatImageButton _bottomSheetArrow;
        private AppCompatButton _prevLocation;
        private AppCompatButton _nextLocation;
        private TextView _noAddressLabel;
        private TextView _locationCount;
        private FloatingActionButton _fab;
        private AttachmentsAdapter _attachmentsAdapter;
        private TextView _name;
        private TextView _number;
        private TextView _description;
        private TextView _street;
        private TextView _cityStateZip;
        private ImageButton _multipleLocationsWarningBtn;

        /// <summary>
        /// Attachment tapped while storage permission was missing; it is opened and cleared once
        /// every requested permission is granted.
        /// </summary>
        private AttachmentModel _pendingAttachmentToView;

        [Inject]
        public ILocationService LocationsService { get; set; }

        public IObservable<IView> ViewReady
        {
            // Emits this activity once on subscription and completes, so the view counts as ready
            // immediately.
            get { return Observable.Return(this); }
        }

        public IObservable<bool> IsVisible
        {
            // Completes without ever emitting a visibility value.
            get { return Observable.Empty<bool>(); }
        }

        /// <summary>
        /// Callers launch the screen with this intent so OnCreate can read the job id.
        /// </summary>
        public static Intent CreateIntent(Context context, int jobId)
        {
            var intent = new Intent(context, typeof(JobDetailsActivity));
            intent.PutExtra(JobIdKey, jobId);
            return intent;
        }

        /// <summary>
        /// True hides the no-address overlay, shows the city line and reassigns the street text
        /// from the Street property, which reads _street.Text. False goes through NoLocations,
        /// which touches _map, so the map must be ready before this is set to false.
        /// </summary>
        bool IJobDetailsView.HasJobAddress { get => _hasJobAddress; set {

                _hasJobAddress = value;

                if (_hasJobAddress) {

                    _noAddressView.Visibility = ViewStates.Gone;

                    _cityStateZip.Visibility = ViewStates.Visible;

                    _street.Text = ((IJobDetailsView) this).Street;

                } else {

                    NoLocations("No Job Address Available");

                    _cityStateZip.Visibility = ViewStates.Gone;

                    _street.Text = "No address available";

                }

            } }

        /// <summary>
        /// The index is stored even when no marker has that key; ShowMarker then leaves the camera
        /// where it is.
        /// </summary>
        int IJobDetailsView.CurrentLocationIndex { get => _currentLocationIndex; set {

                _currentLocationIndex = value;

                ShowMarker(value);

            } }

        string IJobDetailsView.CurrentLocation {

            get => _locationCount.Text;

            set => _locationCount.Text = value;

        }

        /// <summary>
        /// The getter counts markers rather than returning the last value set: it is true only with
        /// two or more. The setter only toggles the locations bar and warning button.
        /// </summary>
        bool IJobDetailsView.HasMultipleResults { get => (_geocodeResults?.Count ?? 0) > 1; set {

                ToggleMultipleLocationsView(value);

            } }

        bool IJobDetailsView.ShouldShowPreviousLocationButton { 
            get => _prevLocation.Visibility == ViewStates.Visible; 
            // Invisible rather than Gone keeps the button's space, so the location row does not
            // shift when it hides.
            set => _prevLocation.Visibility = value ? ViewStates.Visible : ViewStates.Invisible; 
        }

        bool IJobDetailsView.ShouldShowNexLocationButton { 
            get => _nextLocation.Visibility == ViewStates.Visible; 
            set => _nextLocation.Visibility = value ? ViewStates.Visible : ViewStates.Invisible;
        }

        string IJobDetailsView.JobName { 
            get => _name.Text; 
            set => _name.Text = value; 
        }

        string IJobDetailsView.JobNumber { 
            get => _number.Text; 
            set { 
                _number.Text = value;
                // Blank or whitespace numbers collapse the view entirely so no empty line is left
                // behind.
                if (string.IsNullOrWhiteSpace(value)) 
                    { _number.Visibility = ViewStates.Gone; } 
                else 
                    { _number.Visibility = ViewStates.Visible; }
            } 
        }

        string IJobDetailsView.Street { 
            get => _street.Text; 
            set => _street.Text = value; 
        }

        string IJobDetailsView.CityStateZip { 
            get => _cityStateZip.Text; 
            set => _cityStateZip.Text = value; 
        }

        string IJobDetailsView.JobDescription { 
            get => _description.Text; 
            set { 
                _description.Text = value;
                // Like JobNumber, a blank description removes the view from the layout.
                if (string.IsNullOrWhiteSpace(value)) 
                    { _description.Visibility = ViewStates.Gone; } 
                else 
                    { _description.Visibility = ViewStates.Visible; }
            } 
        }

        IEnumerable<AttachmentModel> IJobDetailsView.Attachments { 
            // The getter yields null before the adapter exists; the setter swaps null for an empty
            // sequence so the adapter never receives null.
            get => _attachmentsAdapter?.Attachments; 
            set => _attachmentsAdapter.Attachments = value ?? Enumerable.Empty<AttachmentModel>(); 
        }

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // Injection must come first so LocationsService is set before OnMapReady uses it.
            this.InjectProperties();
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.activity_job_details);
            // A launch without the extra yields -1, which is still passed to the driver once the
            // map is ready.
            _jobId = Intent.GetIntExtra(JobIdKey, -1);

            _progress = FindViewById<ProgressBar>(Resource.Id.job_details_progress);
            _locationCount = FindViewById<TextView>(Resource.Id.job_details_location_count);
            _noAddressLabel = FindViewById<TextView>(Resource.Id.job_details_no_address);
            _name = FindViewById<TextView>(Resource.Id.job_details_job_name);
            _number = FindViewById<TextView>(Resource.Id.job_details_job_number);
            _street = FindViewById<TextView>(Resource.Id.job_details_street);
            _cityStateZip = FindViewById<TextView>(Resource.Id.job_details_citystatezip);
            _description = FindViewById<TextView>(Resource.Id.job_details_description);

            _noAddressView = FindViewById(Resource.Id.job_details_no_address_view);
            _mapFrame = FindViewById(Resource.Id.job_details_map_container);
            _locationsLayout = FindViewById(Resource.Id.job_details_locations_layout);

            _attachments = FindViewById<RecyclerView>(Resource.Id.job_details_attachments_recycler);
            _attachments.SetLayoutManager(new LinearLayoutManager(this));
            _attachmentsAdapter = new AttachmentsAdapter();
            // Attachment taps come back to OnAttachmentTapped on this activity.
            _attachmentsAdapter.SetOnAttachmentTappedListener(this);
            _attachments.SetAdapter(_attachmentsAdapter);

            _fab = FindViewById<FloatingActionButton>(Resource.Id.job_details_fab);
            _fab.SetOnClickListener(this);
            // The FAB stays hidden until OnLocationsLoaded adds at least one marker.
            _fab.Hide();

            var _closeBtn = FindViewById(Resource.Id.job_details_close_btn);
            _closeBtn.SetOnClickListener(this);

            _prevLocation = FindViewById<AppCompatButton>(Resource.Id.job_details_prev_location);
            _nextLocation = FindViewById<AppCompatButton>(Resource.Id.job_details_next_location);

            _prevLocation.SetOnClickListener(this);
            _nextLocation.SetOnClickListener(this);

            _multipleLocationsWarningBtn = FindViewById<ImageButton>(Resource.Id.job_details_multiple_locations_warning_btn);
            _multipleLocationsWarningBtn.SetOnClickListener(this);

            _bottomSheetArrow = FindViewById<AppCompatImageButton>(Resource.Id.job_details_arrow);
            _bottomSheetArrow.SetOnClickListener(this);

            _bottomSheet = FindViewById(Resource.Id.job_details_bottomsheet);

            _bottomSheetBehavior = BottomSheetBehavior.From(_bottomSheet);
            // The sheet starts hidden; OnJobFinishedLoading slides it in once the job is known.
            _bottomSheetBehavior.State = BottomSheetBehavior.StateHidden;
            _bottomSheetBehavior.SetBottomSheetCallback(new BottomSheetCallback(this));

            var fragment = SupportMapFragment.NewInstance().JavaCast<SupportFragment>();
            // Commit schedules the transaction asynchronously; the map itself arrives later
            // through GetMapAsync.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.job_details_map_container, fragment, MapFragmentTag).Commit();

            // The driver is created before GetMapAsync so it exists when OnMapReady calls
            // LoadForJobId.
            _driver = new JobDetailsViewDriver(this);
            fragment.JavaCast<SupportMapFragment>().GetMapAsync(this);
        }

        public override bool OnSupportNavigateUp()
        {
            // Up navigation behaves like the back button.
            OnBackPressed();

            return true;
        }

        /// <summary>
        /// As async void, the awaited location lookup hands control back to Android, and exceptions
        /// from it are not returned to any caller.
        /// </summary>
        async void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) {

            _map = googleMap;

            // Let the user modify the map view how they'd like
            googleMap.UiSettings.ZoomGesturesEnabled = true;
            googleMap.UiSettings.TiltGesturesEnabled = true;
            googleMap.UiSettings.ScrollGesturesEnabled = true;
            googleMap.UiSettings.RotateGesturesEnabled = true;
            googleMap.UiSettings.CompassEnabled = true;

            // Retrieve their current location and use that to initially set the map view
            var currentLocation = await LocationsService.GetPresentLocation(4);

            // On a location error the camera stays where the map starts, but loading the job still
            // goes ahead.
            if (!currentLocation.HasError)
            {
                var viewLocation = new LatLng(currentLocation.Latitude, currentLocation.Longitude);
                _map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(viewLocation, MapZoomLevel));
            }

            // Loading begins only after _map is set, because the marker and no-location code
            // dereference it.
            _driver.LoadForJobId(_jobId);
        }

        void IJobDetailsView.OnJobFinishedLoading(Job job)
        {
            // With an address the progress bar stays until OnLocationsLoaded or
            // OnLocationsFailedToLoad hides it; without one it is hidden now.
            if (job.JobAddress != null) {
                _driver.LoadLocations(job.JobAddress.Address);
            } else {
                _progress.Visibility = ViewStates.Gone;
            }

            _bottomSheet.SlideInFromBottom();
            FindViewById(Resource.Id.job_details_bottomsheet_shadow).Visibility = ViewStates.Visible;
        }

        void IJobDetailsView.OnJobFailedToLoad()
        {
            // Pressing Close finishes the activity, returning the user to the previous screen.
            var dialog = Dialogs.AlertWithContinuation(this, 
                                         "Couldn't Load Job Details", 
                                         "Sorry, but there was an error when trying to load this job. Press 'Close' to return to where you were.", 
                                         () => Finish(), 
                                         "Close");
            dialog.Show();
            _progress.Visibility = ViewStates.Gone;
            // The sheet is removed so only the dialog over the map remains.
            _bottomSheet.Visibility = ViewStates.Gone;
        }

        void IJobDetailsView.OnLocationsLoaded(IEnumerable<GeocodeResult> results)
        {
            // Replaced before the empty check so the FAB and callbacks see only this batch of
            // results.
            _geocodeResults = new Dictionary<int, MarkerResult>();
            if (results.IsNullOrEmpty()) {
                NoLocations("No Locations Found");
                _fab.Hide();
            } else {
                int index = 0;
                // Each result becomes a marker titled with its street and a snippet such as "City,
                // State Postal"; three results get keys 0, 1 and 2.
                foreach (var location in results) {
                    var options = new MarkerOptions();
                    options.SetPosition(new LatLng(location.Latitude, location.Longitude));
                    options.SetTitle(location.Street);
                    options.SetSnippet(location.City + ", " + location.State + " " + location.Postal);
                    var marker = _map.AddMarker(options);
                    _geocodeResults.Add(index++, new MarkerResult(marker, location));
                }

                // Moves the camera to the first marker; when the animation ends, OnFinish opens
                // the info window of the marker at _currentLocationIndex.
                ShowMarker(0);

                _fab.Show();

                // Asks Android to rebuild the options menu now that locations exist.
                InvalidateOptionsMenu();
            }

            _progress.Visibility = ViewStates.Gone;
        }

        void IJobDetailsView.OnLocationsFailedToLoad()
        {
            NoLocations("Couldn't Obtain Locations");
            _progress.Visibility = ViewStates.Gone;
        }

        void IView.OnError(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        void Android.Gms.Maps.GoogleMap.ICancelableCallback.OnCancel()
        {
            // No need to implement
        }

        /// <summary>
        /// Runs when ShowMarker's 1000 ms camera animation completes: every open info window is
        /// closed first, so only the selected marker's window ends up shown.
        /// </summary>
        void Android.Gms.Maps.GoogleMap.ICancelableCallback.OnFinish()
        {
            // Hide any currently showing info windows
            foreach (var result in _geocodeResults) {
                if (result.Value.Marker.IsInfoWindowShown)
                {
                    result.Value.Marker.HideInfoWindow();
                }
            }

            // Show the infowindow for the dropped marker
            if (_geocodeResults != null && _geocodeResults.ContainsKey(_currentLocationIndex))
            {
                _geocodeResults[_currentLocationIndex].Marker.ShowInfoWindow();
            }
        }

        /// <summary>
        /// Dispatches by view id across all the views registered as clickable in OnCreate.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            if (v.Id == Resource.Id.job_details_arrow)
            {
                ToggleBottomSheetState();
            }
            else if (v.Id == Resource.Id.job_details_fab)
            {
                // The FAB does nothing until a marker exists at the selected key.
                if (_geocodeResults.IsNullOrEmpty() || !_geocodeResults.ContainsKey(_currentLocationIndex))
                {
                    return;
                }

                // Navigation gets the geocode result behind the selected marker, not the raw job
                // address.
                _driver.NavigationRequested(_geocodeResults[_currentLocationIndex].Location);
            }
            else if (v.Id == Resource.Id.job_details_prev_location)
            {
                // Passes a step of -1; the driver decides the new location index.
                _driver.ChangeLocation(-1);
            }
            else if (v.Id == Resource.Id.job_details_next_location)
            {
                _driver.ChangeLocation(1);
            }
            else if (v.Id == Resource.Id.job_details_close_btn)
            {
                Finish();
            }
            else if (v.Id == Resource.Id.job_details_multiple_locations_warning_btn)
            {
                ShowWarning();
            }
        }

        /// <summary>
        /// Animations run only when the visibility differs, so repeated calls with the same value
        /// replay nothing.
        /// </summary>
        private void ToggleMultipleLocationsView(bool isShown) {
            var layout = FindViewById(Resource.Id.job_details_locations_layout);
            if (isShown) {
                if (layout.Visibility != ViewStates.Visible) {
                    layout.SlideInFromTop();
                }

                if (_multipleLocationsWarningBtn.Visibility != ViewStates.Visible) {
                    _multipleLocationsWarningBtn.FadeIn();
                }
            } else {
                if (layout.Visibility != ViewStates.Gone) {
                    layout.SlideOutToTopGone();
                }

                if (_multipleLocationsWarningBtn.Visibility == ViewStates.Visible) {
                    _multipleLocationsWarningBtn.FadeOutGone();
                }
            }
        }

        /// <summary>
        /// Keys without a marker, such as any key before locations load, leave the camera
        /// untouched.
        /// </summary>
        private void ShowMarker(int index)
        {
            if (_geocodeResults != null && _geocodeResults.ContainsKey(index))
            {
                var marker = _geocodeResults[index].Marker;
                // Passing this as the callback makes OnFinish run after the 1000 ms animation.
                _map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(marker.Position, MapZoomLevel), 1000, this);
            }
        }

        /// <summary>
        /// Besides showing the message overlay and hiding the FAB, this freezes all map gestures
        /// and the compass so the map acts as a static backdrop; only OnMapReady turns them on.
        /// </summary>
        private void NoLocations(string message)
        {
            _noAddressLabel.Text = message;
            _noAddressView.FadeIn();
            _fab.Hide();
            _map.UiSettings.ZoomGesturesEnabled = false;
            _map.UiSettings.TiltGesturesEnabled = false;
            _map.UiSettings.ScrollGesturesEnabled = false;
            _map.UiSettings.RotateGesturesEnabled = false;
            _map.UiSettings.CompassEnabled = false;
        }

        private void ToggleBottomSheetState()
        {
            // Every state other than expanded, including hidden, collapsed or settling, leads to
            // expanded.
            if (_bottomSheetBehavior.State == BottomSheetBehavior.StateExpanded)
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
            }
            else
            {
                _bottomSheetBehavior.State = BottomSheetBehavior.StateExpanded;
            }
        }

        private bool ShouldShowFabOnBottomSheetCollapse()
        {
            // The FAB regrows on collapse only when at least one marker exists.
            return !_geocodeResults.IsNullOrEmpty();
        }

        /// <summary>
        /// Holds the activity only through a weak reference so the sheet behavior does not keep a
        /// finished activity alive.
        /// </summary>
        private class BottomSheetCallback : BottomSheetBehavior.BottomSheetCallback
        {
            private WeakReference<JobDetailsActivity> _a;

            public BottomSheetCallback (JobDetailsActivity parent) {
                _a = new WeakReference<JobDetailsActivity>(parent);
            }

            public override void OnSlide (Android.Views.View bottomSheet, float slideOffset)
            {
                if (_a == null)
                {
                    return;
                }

                JobDetailsActivity a;
                if (_a.TryGetTarget(out a))
                {
                    // Maps the sheet offset to arrow rotation: offset 0 gives 270 degrees, offset
                    // 1 gives 90, and a negative offset while hiding, such as -1, gives 450.
                    a._bottomSheetArrow.Rotation = -180 * slideOffset + 270;
                }
            }

            public override void OnStateChanged (Android.Views.View bottomSheet, int newState)
            {
                if (_a == null)
                {
                    return;
                }

                JobDetailsActivity a;
                if (_a.TryGetTarget(out a))
                {
                    // On collapse the FAB scales back to full size if markers exist, and the
                    // locations bar returns when there are two or more; any other state shrinks
                    // the FAB and hides the bar so neither sits over the open sheet.
                    if (newState == BottomSheetBehavior.StateCollapsed)
                    {
                        if (a.ShouldShowFabOnBottomSheetCollapse()) {
                            a._fab.Animate().ScaleX(1).ScaleY(1).SetDuration(300).Start();
                        }

                        if (a._geocodeResults.Count > 1 && a._locationsLayout.Visibility != ViewStates.Visible) {
                            a._locationsLayout.SlideInFromTop();
                        }
                    }
                    else
                    {
                        a._fab.Animate().ScaleY(0).ScaleX(0).SetDuration(300).Start();

                        if (a._locationsLayout.Visibility == ViewStates.Visible) {
                            a._locationsLayout.SlideOutToTopGone();
                        }
                    }
                }
            }

            protected override void Dispose (bool disposing)
            {
                // After base disposal, a still-live target is dropped so the callback no longer
                // refers to the activity.
                base.Dispose (disposing);

                JobDetailsActivity a;
                if (_a != null && _a.TryGetTarget(out a) && a != null) {
                    _a.SetTarget(null);
                    _a = null;
                }
            }
        }

        /// <summary>
        /// Pairs a map marker with the geocode result it came from; the FAB sends Location to
        /// navigation.
        /// </summary>
        public class MarkerResult {
            public Marker Marker { get; }
            public GeocodeResult Location { get; }

            public MarkerResult(Marker marker, GeocodeResult location) {
                Marker = marker;
                Location = location;
            }
        }

        private void ShowWarning() {
            var dialog = Dialogs.AlertWithContinuation(this, 
                                                       "Multiple Locations Received", 
                                                       "VelraNia has received multiple locations from this job's address. " +
                                                       "Please make sure you have the desired location selected prior to requesting " +
                                                       "navigation. We don't want you to get lost!", 
                                                       () => _multipleLocationsWarningBtn.FadeOutGone(),
                                                       "Ok");

            dialog.Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Storage permission has been granted, preview the attachment.
            if (requestCode == RequestStoragePermission) 
            {
                // Opens the pending attachment only if every requested permission was granted; on
                // a refusal the alert explains why, and the pending attachment is kept.
                if (grantResults.All(x => x == Permission.Granted))
                {
                    if (_pendingAttachmentToView != null)
                    {
                        var attachmentService = App.CreateAttachmentService();
                        attachmentService.OpenAttachment(_pendingAttachmentToView.FileName, _pendingAttachmentToView.BlobUrl, _pendingAttachmentToView.LocalPath);
                        // Cleared after opening so a later grant does not reopen the same file.
                        _pendingAttachmentToView = null;
                    }
                }
                else
                {
                    var dialog = Dialogs.SimpleAlert(this, 
                                                     "Attachment Permission", 
                                                     "VelraNia needs your permission for storage access to view attachments.", 
                                                     "Ok");
                    dialog.Show();
                }
            }
        }

        void IAttachmentTappedListener.OnAttachmentTapped(AttachmentModel attachment)
        {
            // Storage permission not granted, ask for it
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) == Permission.Denied) 
            {
                // Should we show an explanation?
                if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.WriteExternalStorage)) 
                {
                    // Show an explanation to the user asynchronously -- don't block
                    // this thread waiting for the user's response! After the user
                    // sees the explanation, try again to request the permission.
                    var dialog = Dialogs.SimpleAlert(this, 
                                                     "Permission Needed", 
                                                     "VelraNia needs storage permission to be able to download attachments.", 
                                                     "Ok",
                                                     () => {
                                                         // On the rationale path the attachment is remembered
                                                         // only when the user presses Ok, right before the
                                                         // request is made.
                                                         _pendingAttachmentToView = attachment;
                                                         ActivityCompat.RequestPermissions(this, 
                                                                                           new string[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage }, 
                                                                                           RequestStoragePermission);
                                                     });
                    dialog.Show();
                } 
                else 
                {
                    // Grab a reference to the attachment, so that when the user grants permission we can proceed
                    // with showing it.
                    _pendingAttachmentToView = attachment;

                    // No explanation needed, we can request the permission.
                    ActivityCompat.RequestPermissions(this, 
                                                      new string[] { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage }, 
                                                      RequestStoragePermission);
                }

                // The attachment is opened later by OnRequestPermissionsResult, not here.
                return;
            }

            // Otherwise we already have permissions, go right ahead and view it.
            Toast.MakeText(this, "Opening...", ToastLength.Long).Show();

            var attachmentService = App.CreateAttachmentService();
            // The attachment service receives the file name, blob URL and local path; this is the
            // same call made after a later grant.
            attachmentService.OpenAttachment(attachment.FileName, attachment.BlobUrl, attachment.LocalPath);
        }
    }
}
