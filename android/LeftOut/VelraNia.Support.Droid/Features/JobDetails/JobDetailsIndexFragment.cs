/*
 * Displays one job's details on Android and relays user actions to whatever consumes the
 * IJobDetailsIndexView observables. The fragment fills in the job header, a small map with one
 * marker per location, a description that shows a read-more truncation, a bottom sheet for picking
 * a stage, a customer row and toolbar menu items. Taps, map readiness and permission checks are
 * pushed into Rx subjects. The interface's setter methods then update views, mostly through
 * Activity?.RunOnUiThread, so they do nothing once the fragment is detached. Property injection in
 * OnCreateView must run before OnViewReady, and the map must signal MapReady before LoadLocations
 * can place markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using VelraNia.FeatureFlags;
using VelraNia.Locale;
using VelraNia.Mobile;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.TimeTracking.JobDetails;
using VelraNia.Mobile.TimeTracking.TaskPicker;
using VelraNia.Mobile.TimeTracking.TimeEntryTasks;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Comments;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Customer;
using VelraNia.Support.Droid.Features.TimeTracking.JobAndTask;
using VelraNia.Support.Droid.Features.TaskPicker;
using VelraNia.Support.Droid.Features.TimeTracking;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.BottomSheet;
using Math = System.Math;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Support.Droid.Features.JobDetails
{
    /// <summary>
    /// Serves as the Android view for job details and also receives Google Map callbacks: map-ready
    /// and marker clicks.
    /// </summary>
    public class JobDetailsIndexFragment : DrivenFragment, IJobDetailsIndexView, IOnMapReadyCallback, GoogleMap.IOnMarkerClickListener
    {
        /// <summary>
        /// Each subject backs exactly one IJobDetailsIndexView observable below, and view click
        /// handlers or Android callbacks feed it with OnNext.
        /// </summary>
        private readonly Subject<object> _backTapSub = new Subject<object>();
        private readonly Subject<object> _geoFenceInfoTapSub = new Subject<object>();
        private readonly Subject<object> _navigationTapSub = new Subject<object>();
        private readonly Subject<object> _clockActionTapSub = new Subject<object>();
        private readonly Subject<GeocodeResult> _locationTapSub = new Subject<GeocodeResult>();
        private readonly Subject<bool> _mapReadySub = new Subject<bool>();
        private readonly Subject<bool> _permissionResultSub = new Subject<bool>();
        private readonly Subject<bool> _locationEnabledSub = new Subject<bool>();
        private readonly Subject<object> _updateStageSub = new Subject<object>();
        private readonly Subject<object> _followTapSub = new Subject<object>();
        private readonly Subject<JobStage> _stageSelectedSub = new Subject<JobStage>();
        private readonly Subject<object> _customerTapped = new Subject<object>();

        private const string AttachmentTag = "AttachmentsFragmentDynamic";
        /// <summary>
        /// Expanded map height in dp; LoadLocations converts it to pixels with DpToPx.
        /// </summary>
        private const int MapExpandedHeight = 220;
        /// <summary>
        /// Number of lines the description shows before it is cut down to a read-more string.
        /// </summary>
        private const int JobDescriptionMaxLines = 3;
        /// <summary>
        /// Maps each Google marker Id to the location it was drawn for; LoadLocations fills it and
        /// OnMarkerClick reads from it.
        /// </summary>
        private Dictionary<string, GeocodeResult> _markerLocations = new Dictionary<string, GeocodeResult>();

        private ProgressBar _progressBar;
        private GoogleMap _map;
        private FrameLayout _mapFrame;
        private RelativeLayout _descContainer;
        private Button _clockInButton;
        private Button _switchButton;
        private TextView _jobName;
        private TextView _jobNumber;
        private TextView _addressLabel;
        private TextView _getDirectionsLabel;
        private TextView _jobDescription;
        private TextView _jobStage;
        private View _toolbarJobColorView;
        private View _headerJobColorView;
        private BottomSheetDialog _bottomSheetDialog;
        private ViewGroup _buttonsContainer;
        private Toolbar _toolbar;
        private JobStagesAdapter _stagesAdapter;
        private IMenu _menu;
        private AndroidX.RecyclerView.Widget.RecyclerView _stagesRecyclerView;
        private TextView _noStagesText;
        private AndroidX.Core.Widget.NestedScrollView _nestedScrollContainer;
        private TextView _customerIconView;
        private TextView _customerNameTextView;
        private View _customerContainerView;
        /// <summary>
        /// Keeps the raw description, because the TextView's own text may be swapped for a
        /// truncated read-more spannable.
        /// </summary>
        private string _jobDescriptiontext;
        /// <summary>
        /// The public property and the explicit interface property below both return the same
        /// subject.
        /// </summary>
        public IObservable<object> GeoFenceInfoTapped => _geoFenceInfoTapSub;

        /// <summary>
        /// The [Inject] properties stay null until InjectProperties runs in OnCreateView.
        /// </summary>
        [Inject] private IActivityNavigation Navigation { get; set; }

        [Inject] private ReportingService Reporting { get; set; }

        [Inject] private IViewFactory ViewFactory { get; set; }

        [Inject] private IFeatureSet<VelraNia.Mobile.Core.Features> Features { get; set; }

        IObservable<object> IJobDetailsIndexView.BackTapped => _backTapSub;

        IObservable<object> IJobDetailsIndexView.GeoFenceInfoTapped => _geoFenceInfoTapSub;

        IObservable<object> IJobDetailsIndexView.NavigationTapped => _navigationTapSub;

        IObservable<object> IJobDetailsIndexView.ClockActionTapped => _clockActionTapSub;

        IObservable<GeocodeResult> IJobDetailsIndexView.LocationSelected => _locationTapSub;

        IObservable<bool> IJobDetailsIndexView.MapReady => _mapReadySub;

        IObservable<bool> IJobDetailsIndexView.PermissionResult => _permissionResultSub;

        IObservable<bool> IJobDetailsIndexView.LocationEnabled => _locationEnabledSub;

        IObservable<object> IJobDetailsIndexView.UpdateStageMenuTapped => _updateStageSub;

        IObservable<JobStage> IJobDetailsIndexView.StageSelected => _stageSelectedSub;

        IObservable<object> IJobDetailsIndexView.FollowTapped => _followTapSub;

        IObservable<object> IJobDetailsIndexView.CustomerTapped => _customerTapped;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Must run first, because later callbacks use Navigation, Reporting, ViewFactory and
            // Features, including OnViewReady's error handler.
            this.InjectProperties();

            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.fragment_jobdetails_index, container, false);
        }

        /// <summary>
        /// Undoes OnResume: the activity's main toolbar becomes the action bar again, gets its
        /// navigation handler back and is shown again.
        /// </summary>
        public override void OnStop()
        {
            (Activity as AppCompatActivity).SetSupportActionBar(Navigation.MainToolbar);
            Navigation.RestoreMainToolbarNavHandler();
            Navigation.MainToolbar.Visibility = ViewStates.Visible;

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Hides the shared main toolbar and installs this screen's own toolbar, whose
            // navigation icon pops one screen.
            Navigation.MainToolbar.Visibility = ViewStates.Gone;
            (Activity as AppCompatActivity).SetSupportActionBar(_toolbar);
            _toolbar.SetNavigationOnClickListener(new OnClickListener(view =>
            {
                Navigation.Pop(1);
            }));
        }

        /// <summary>
        /// Binds every view, builds the stage bottom sheet and wires the click handlers to the
        /// subjects, then starts loading the map.
        /// </summary>
        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            try
            {
                _toolbar = view.FindViewById<Toolbar>(Resource.Id.jobdetails_toolbar);
                _mapFrame = view.FindViewById<FrameLayout>(Resource.Id.jobdetails_map_frame);
                _descContainer = view.FindViewById<RelativeLayout>(Resource.Id.jobdetails_desc_container);
                _jobName = view.FindViewById<TextView>(Resource.Id.jobdetails_name_label);
                _jobNumber = view.FindViewById<TextView>(Resource.Id.jobdetails_job_number);
                _addressLabel = view.FindViewById<TextView>(Resource.Id.jobdetails_address_label);
                _jobDescription = view.FindViewById<TextView>(Resource.Id.jobdetails_desc_body_label);
                _progressBar = view.FindViewById<ProgressBar>(Resource.Id.jobdetails_progress_bar);
                _clockInButton = view.FindViewById<Button>(Resource.Id.jobdetails_clockinbutton);
                _switchButton = view.FindViewById<Button>(Resource.Id.jobdetails_switchbutton);
                _toolbarJobColorView = view.FindViewById<View>(Resource.Id.jobdetails_toolbar_job_color);
                _headerJobColorView = view.FindViewById<View>(Resource.Id.jobdetails_header_job_color);
                _buttonsContainer = view.FindViewById<ViewGroup>(Resource.Id.jobDetails_buttons_container);
                _jobStage = view.FindViewById<TextView>(Resource.Id.jobdetails_stage_label);
                _nestedScrollContainer = view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.jobdetails_nested_scroll);
                _customerContainerView = view.FindViewById<View>(Resource.Id.jobdetails_customer_container);
                _customerIconView = view.FindViewById<TextView>(Resource.Id.jobdetails_customer_icon);
                _customerNameTextView = view.FindViewById<TextView>(Resource.Id.jobdetails_customer_name_textview);
                _getDirectionsLabel = view.FindViewById<TextView>(Resource.Id.jobdetails_getdirections_label);

                // The sheet layout is inflated without a parent because the dialog owns it; it is
                // built once per view and reused by each LoadStages call.
                View bottomSheetView = LayoutInflater.Inflate(Resource.Layout.bottomsheet_job_stages, null);
                _bottomSheetDialog = new BottomSheetDialog(Context);
                _bottomSheetDialog.SetContentView(bottomSheetView);
                _stagesRecyclerView = bottomSheetView.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.jobdetails_job_stages_recycler_view);
                _noStagesText = bottomSheetView.FindViewById<TextView>(Resource.Id.jobdetails_job_stage_no_stages_text);
                // Picking a stage publishes it on StageSelected and closes the sheet straight
                // away.
                _stagesAdapter = new JobStagesAdapter(selectedStage =>
                {
                    _stageSelectedSub.OnNext(selectedStage);
                    _bottomSheetDialog.Dismiss();
                });

                _stagesRecyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Context));
                var dividerItemDecoration = new AndroidX.RecyclerView.Widget.DividerItemDecoration(Context, AndroidX.RecyclerView.Widget.DividerItemDecoration.Vertical);
                dividerItemDecoration.Drawable = Context.GetDrawable(Resource.Drawable.job_stages_table_divider);

                _stagesRecyclerView.AddItemDecoration(dividerItemDecoration);
                _stagesRecyclerView.SetAdapter(_stagesAdapter);

                _getDirectionsLabel.SetOnClickListener(new OnClickListener(v =>
                {
                    // The payload is the fragment itself; only the event matters.
                    _navigationTapSub.OnNext(this);
                }));

                _clockInButton.SetOnClickListener(new OnClickListener(v =>
                {
                    // The clock-in and switch buttons feed the same subject, and the payload is
                    // the tapped button view.
                    _clockActionTapSub.OnNext(v);
                }));

                _switchButton.SetOnClickListener(new OnClickListener(v =>
                {
                    _clockActionTapSub.OnNext(v);
                }));

                _jobDescription.Click += (a, b) =>
                {
                    // Each tap on the description toggles between the full text and the truncated
                    // text.
                    CollapseExpandTextView();
                };

                _customerContainerView.SetOnClickListener(new OnClickListener(v => {
                    _customerTapped.OnNext(this);
                }));

                // Enables OnCreateOptionsMenu, which stores _menu; until then the menu-item
                // setters find no menu and change nothing.
                HasOptionsMenu = true;
                // Starts each new view with an empty marker lookup before the new map can add
                // markers.
                _markerLocations.Clear();     
                SetupMap();
            }
            catch (Exception e)
            {
                // Any failure while binding shows a generic toast and is reported as handled, so
                // the screen stays open with whatever fields were bound before the failure.
                Toast.MakeText(Context, "Sorry, but an error has occurred.", ToastLength.Short).Show();
                Reporting.HandledException(e, null);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_job_details_index, menu);
            // Stored so that ShowUpdateStageMenuItem and UpdateFollowText can change items later.
            _menu = menu;
        }

        /// <summary>
        /// The two item checks are independent, and returning false leaves the event unconsumed for
        /// other handlers.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.job_details_update_stage_menu_item)
            {
                _updateStageSub.OnNext(this);
            }

            if (item.ItemId == Resource.Id.job_details_follow_menu_item)
            {
                _followTapSub.OnNext(this);
            }

            return false;
        }

        public override void OnError(string message)
        {
            // Shows the message as a long toast on the UI thread, or nothing if the fragment has
            // no activity.
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        public void ScrollToY(float y)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The cast truncates toward zero, so y = 120.7 scrolls to 120 px.
                _nestedScrollContainer.SmoothScrollTo(0, (int) y);
            });
        }

        /// <summary>
        /// Returns true whether or not the communication tab is added, because the feature flag is
        /// checked inside the UI-thread action.
        /// </summary>
        bool IJobDetailsIndexView.ShowCommunication(int jobId, int? commentId)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (Features.IsEnabled(VelraNia.Mobile.Core.Features.MobileCommun))
                {
                    // The comment id is optional and travels with the job id; the buttons
                    // container is passed alongside as the tuple's second item.
                    var viewParams = new CommentEntityParams(CommentAssociationType.Job, jobId, commentId);
                    var tabsView = new Tuple<CommentEntityParams, object>(viewParams, _buttonsContainer);
                    var payload = ViewFactory.GetView<ICommunicationIndexView>(tabsView);

                    // CommitAllowingStateLoss lets the replacement go through even if the
                    // activity's state has already been saved.
                    ChildFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.jobdetails_communication_frame, payload as CommunicationIndexFragment, "jobdetails_tabs")
                        .CommitAllowingStateLoss();
                }
            });

            return true;
        }

        /// <summary>
        /// Puts a new map fragment into the map frame and asks for the map asynchronously;
        /// OnMapReady below receives it later.
        /// </summary>
        private void SetupMap()
        {
            var mapFrag = new SupportMapFragment().JavaCast<Fragment>();
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.jobdetails_map_frame,  mapFrag).Commit();
            mapFrag.JavaCast<SupportMapFragment>().GetMapAsync(this);
        }     

        bool GoogleMap.IOnMarkerClickListener.OnMarkerClick(Marker marker)
        {
            // Markers are only added in LoadLocations, which registers each marker's Id here, so
            // the lookup finds the location drawn for it.
            var location = _markerLocations[marker.Id];
            _locationTapSub.OnNext(location);
            // Returning false lets the map's default marker-click behaviour run as well.
            return false;
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            // _map is null until this callback runs, and LoadLocations uses it directly.
            _map = googleMap;
            _map.SetOnMarkerClickListener(this);
            _map.UiSettings.ZoomControlsEnabled = true;
            // With zoom and scroll gestures off, the map can be zoomed only with its buttons and
            // cannot be panned.
            _map.UiSettings.ZoomGesturesEnabled = false;
            _map.UiSettings.ScrollGesturesEnabled = false;
            _map.UiSettings.CompassEnabled = true;
            _map.UiSettings.IndoorLevelPickerEnabled = true;
            _map.UiSettings.MapToolbarEnabled = false;

            // Tells the consumer the map can now take markers.
            _mapReadySub.OnNext(true);
        }

        void IJobDetailsIndexView.SetJobColor(string color)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Color.ParseColor throws for strings it cannot parse, such as a value without a
                // leading '#'.
                _toolbarJobColorView.SetBackgroundColor(Color.ParseColor(color));
                _headerJobColorView.SetBackgroundColor(Color.ParseColor(color));
            });
        }

        /// <summary>
        /// Expects at least one location, because the camera centres on the first one and
        /// ElementAt(0) throws on an empty sequence.
        /// </summary>
        void IJobDetailsIndexView.LoadLocations(IEnumerable<GeocodeResult> locations)
        {
            Activity?.RunOnUiThread(() =>
            {
                _mapFrame.Visibility = ViewStates.Visible;
                // Expands the frame to MapExpandedHeight in pixels, for example 660 px on a 480
                // dpi screen.
                _mapFrame.LayoutParameters.Height = DpToPx(MapExpandedHeight);
                _mapFrame.RequestLayout();

                //if single position, zoom in closer
                var defaultZoom = locations.Count() == 1 ? 10 : 5;
                var update = CameraUpdateFactory.NewLatLngZoom(new LatLng(locations.ElementAt(0).Latitude, locations.ElementAt(0).Longitude), defaultZoom);
                 
                foreach (var location in locations)
                {
                    var pos = new LatLng(location.Latitude, location.Longitude);
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker());
                    markerOptions.SetPosition(pos);

                    var marker = _map.AddMarker(markerOptions);
                    // Marker ids come from the map, so each drawn marker gets its own entry for
                    // OnMarkerClick.
                    _markerLocations.Add(marker.Id, location);
                }                

                _map.MoveCamera(update);
            });
        }

        /// <summary>
        /// Scales dp by DensityDpi / 160: at 420 dpi, 220 dp is 577.5, which Math.Round's default
        /// to-even rounding makes 578 px.
        /// </summary>
        int DpToPx(int dp)
        {
            return (int) Math.Round(dp * ((int) Context.Resources.DisplayMetrics.DensityDpi / 160f), 0);
        }

        void IJobDetailsIndexView.SetAddress(string address)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The address and its directions link are shown together.
                _addressLabel.Visibility = ViewStates.Visible;
                _getDirectionsLabel.Visibility = ViewStates.Visible;
                _addressLabel.Text = address;
            });
        }

        void IJobDetailsIndexView.SetJobName(string jobName)
        {
            Activity?.RunOnUiThread(() =>
            {
                _jobName.Text = jobName;
            });
        }

        void IJobDetailsIndexView.SetJobNumber(string jobNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                _jobNumber.Text = jobNumber;
                _jobNumber.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Shows the full text first, then trims it if it runs past the line limit.
        /// </summary>
        void IJobDetailsIndexView.SetJobDescription(string jobDescription)
        {
            Activity?.RunOnUiThread(() =>
            {
                _descContainer.Visibility = ViewStates.Visible;
                _jobDescription.Text = jobDescription;
                _jobDescriptiontext = jobDescription;
                _jobDescription.SetText(jobDescription, TextView.BufferType.Normal);
                // Posting waits until the TextView has been laid out, since LineCount is 0 before
                // layout; for example, a 5-line text exceeds 3 and is replaced with the read-more
                // string.
                _jobDescription.Post(() =>
                {
                    if (_jobDescription.LineCount > JobDescriptionMaxLines)
                    {
                        _jobDescription.SetText(Utils.GetReadMoreString(Context, _jobDescription, jobDescription, JobDescriptionMaxLines), TextView.BufferType.Spannable);
                    }
                });
            });
        }

        void IJobDetailsIndexView.ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        void IJobDetailsIndexView.HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        void IJobDetailsIndexView.ShowSwitchButton()
        {
            Activity?.RunOnUiThread(() =>
            {
                // ShowSwitchButton and ShowClockInButton each show one of the two clock buttons
                // and hide the other.
                _switchButton.Visibility = ViewStates.Visible;
                _clockInButton.Visibility = ViewStates.Gone;
            });
        }

        void IJobDetailsIndexView.ShowClockInButton()
        {
            Activity?.RunOnUiThread(() =>
            {
                _clockInButton.Visibility = ViewStates.Visible;
                _switchButton.Visibility = ViewStates.Gone;
            });
        }

        void IJobDetailsIndexView.ShowWarning(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, title, body, actionString).Show();
            });
        }

        void IJobDetailsIndexView.PopView()
        {
            Activity?.RunOnUiThread(() =>
            {
                Navigation.Pop(1);
            });
        }

        void IJobDetailsIndexView.PopToRoot()
        {
            Activity?.RunOnUiThread(() =>
            {
                Navigation.PopToRoot();
            });
        }

        /// <summary>
        /// Pushes the location permission screen, and its action result is published on
        /// PermissionResult.
        /// </summary>
        void IJobDetailsIndexView.ShowPermissionDetails()
        {
            var viewParams = new PermissionDetailsParams
            {
                PermissionType = PermissionType.Location,
                OnPermissionAction = result => _permissionResultSub.OnNext(result),
                ShowBackButton = true
            };

            var view = ViewFactory.GetView<IPermissionDetailsView>(viewParams) as PermissionDetailsIndexFragment;
            Navigation.Push(view, "permission_details", "");
        }

        void IJobDetailsIndexView.CheckLocationPermissions()
        {
            // On Android 10 (Q) and later, location counts as enabled only if both fine and
            // background location are granted; before that, fine location alone is enough.
            var fineLocationPerm = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation);
            if((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.Q)
            {
                var backgroundLocationPerm = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessBackgroundLocation);
                var enabled = fineLocationPerm == Permission.Granted && backgroundLocationPerm == Permission.Granted;
                // The result is published immediately on the calling thread, not posted to the UI
                // thread.
                _locationEnabledSub.OnNext(enabled);
            }
            else
            {
                _locationEnabledSub.OnNext(fineLocationPerm == Permission.Granted);
            }            
        }

        void IJobDetailsIndexView.ShowLocationSettingsDialog(string title, string message, string okText, string cancelText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Confirming opens the system location settings; cancelling only closes the
                // dialog.
                Dialogs.SimpleConfirm(Context, title, message, okText, () => ShowLocationSettingsIntent(), cancelText).Show();
            });
        }

        void IJobDetailsIndexView.ShowTaskPicker(TaskPickerParams<JobTaskGroup<TaskCode>> paramz)
        {
            var taskPickerView = ViewFactory.GetJobTaskView<ITaskPickerView, JobTaskGroup<TaskCode>>(paramz) as TaskPickerFragment;

            // Pushes the task picker with a fixed title.
            Navigation.Push(taskPickerView, "task_picker", "Select a Task");
        }

        void IJobDetailsIndexView.ShowWarning(string errorHeader, string errorBody)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Shows an alert with a fixed "Ok" button, unlike the overload above that takes
                // its action text.
                Dialogs.SimpleAlert(Context, errorHeader, errorBody, "Ok").Show();
            });
        }

        private void ShowLocationSettingsIntent()
        {
            // The activity is started from the application context, which is not an activity, so
            // the NewTask flag is needed.
            var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            intent.SetFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.ApplicationContext.StartActivity(intent);
        }

        void IJobDetailsIndexView.SetJobStage(string jobStage)
        {
            Activity?.RunOnUiThread(() =>
            {
                // A null or empty stage hides the label and clears its text instead of showing an
                // empty line.
                if (string.IsNullOrEmpty(jobStage))
                {
                    _jobStage.Visibility = ViewStates.Gone;
                    _jobStage.Text = string.Empty;
                    return;
                }

                _jobStage.Visibility = ViewStates.Visible;                
                _jobStage.Text = jobStage;
            });
        }

        /// <summary>
        /// Refreshes the stage list, then shows the bottom sheet, or closes it if it is already
        /// open.
        /// </summary>
        void IJobDetailsIndexView.LoadStages(IEnumerable<JobStage> stages, JobStage currentStage)
        {
            Activity?.RunOnUiThread(() =>
            {
                _stagesAdapter.SetData(stages, currentStage);
                _stagesAdapter.NotifyDataSetChanged();

                // When the extension reports no stages, the list is hidden and the "no stages"
                // text is shown in its place.
                if (stages.IsNullOrEmpty())
                {
                    _stagesRecyclerView.Visibility = ViewStates.Gone;
                    _noStagesText.Visibility = ViewStates.Visible;
                }
                else
                {
                    _stagesRecyclerView.Visibility = ViewStates.Visible;
                    _noStagesText.Visibility = ViewStates.Gone;
                }

                // Calling this while the sheet is open closes it after updating the data, so
                // repeated calls toggle the sheet.
                if (_bottomSheetDialog.IsShowing)
                {
                    _bottomSheetDialog.Dismiss();
                    return;
                }

                _bottomSheetDialog.Create();
                _bottomSheetDialog.Show();
            });            
        }

        void IJobDetailsIndexView.ShowUpdateStageMenuItem(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Does nothing if the options menu has not been created yet.
                _menu?
                .FindItem(Resource.Id.job_details_update_stage_menu_item)
                .SetVisible(show);
            });
        }

        void IJobDetailsIndexView.UpdateFollowText(string followText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Does nothing if the menu or the follow item is not there.
                var followMenu = _menu?.FindItem(Resource.Id.job_details_follow_menu_item);
                followMenu?.SetTitle(followText);
            });
        }

        void IJobDetailsIndexView.ShowConfirmationMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        void IJobDetailsIndexView.SetCustomerDetails(CustomerType customerType, string customerName)
        {
            // The customer row appears only when the Customers feature is on; otherwise it keeps
            // its layout state.
            Activity?.RunOnUiThread(() =>
            {
                if (Features.IsEnabled(VelraNia.Mobile.Core.Features.Customers))
                {
                    _customerContainerView.Visibility = ViewStates.Visible;
                    _customerNameTextView.Text = customerName;

                    // Only Person and Business set an icon; any other type keeps the icon text
                    // from before.
                    switch (customerType)
                    {
                        case CustomerType.Person:
                            _customerIconView.Text = Resources.GetString(Resource.String.icon_material_person);
                            break;
                        case CustomerType.Business:
                            _customerIconView.Text = Resources.GetString(Resource.String.icon_material_business);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Expands when the text fits within the limit, which includes the truncated state, and
        /// truncates otherwise: a 6-line text shown as 3 lines expands to 6, and the next tap (6
        /// &gt; 3) truncates it again.
        /// </summary>
        void CollapseExpandTextView()
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_jobDescription.LineCount <= JobDescriptionMaxLines)
                {
                    _jobDescription.Text = _jobDescriptiontext;
                    // Turns off single-line mode so the full text can wrap across as many lines as
                    // it needs.
                    _jobDescription.SetSingleLine(false);
                }
                else
                {
                    // Posting makes the read-more text be measured against the current layout.
                    _jobDescription.Post(() =>
                    {
                        _jobDescription.SetText(Utils.GetReadMoreString(Context, _jobDescription, _jobDescriptiontext, JobDescriptionMaxLines), TextView.BufferType.Spannable);
                    });
                }
            });
        }

        void IJobDetailsIndexView.ShowCustomerDetials(CustomerDetailsViewParam paramz)
        {
            // Pushes the customer details screen built from the given parameters.
            CustomerDetailsFragment view = ViewFactory.GetView<ICustomerDetails>(paramz) as CustomerDetailsFragment;
            Navigation.Push(view, "customer_details", "");
        }

        void IJobDetailsIndexView.ShowGpsGeoFenceInfo()
        {
            // Pushes the geofence information screen, which takes no parameters.
            var view = ViewFactory.GetView<IGeofenceInfoView>() as GeoFenceInfoFragment;
            Navigation.Push(view, "geofence_info", "");
        }
    }
}
