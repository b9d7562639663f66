/*
 * Shows one job's details screen: the header, description, customer row, a map with location pins,
 * the clock-in or switch button, a stage picker sheet and an area for communication tabs. User
 * actions are pushed into Rx subjects and exposed as the IJobDetailsIndexView observables. These
 * actions include taps, menu items, marker clicks, stage picks and permission results. The
 * interface's setter and Show methods let the driving side fill the screen, and most of them post
 * their work to the UI thread through Activity, so they do nothing once the fragment has no
 * activity. SetupMap must run first, because the GoogleMap only exists after OnMapReady fires and
 * emits MapReady. Menu visibility is kept in flags, so it holds whether the setters run before or
 * after the menu is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Customer;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAndTask;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteDetails;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Comments.Models;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using Android.Views.InputMethods;
using VelraNia.Mobile.Droid.Navigation;
using Google.Android.Material.BottomSheet;
using System.Reactive;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.JobDetails
{
    /// <summary>
    /// JobDetailsIndexFragment
    /// </summary>
    public class JobDetailsIndexFragment : DrivenFragment, IJobDetailsIndexView, IOnMapReadyCallback, GoogleMap.IOnMarkerClickListener
    {
        /// <summary>
        /// Each subject backs one IJobDetailsIndexView observable, and the listeners and callbacks
        /// below call OnNext on it. A plain Subject keeps no history, so a subscriber only sees
        /// events raised after it subscribes.
        /// </summary>
        private readonly Subject<object> _backTapSub = new Subject<object>();
        private readonly Subject<object> _geoFenceInfoTapSub = new Subject<object>();
        private readonly Subject<object> _navigationTapSub = new Subject<object>();
        private readonly Subject<object> _clockActionTapSub = new Subject<object>();
        private readonly Subject<GeocodeResult> _locationTapSub = new Subject<GeocodeResult>();
        /// <summary>
        /// Emits true each time OnMapReady runs. This is the signal that the map-dependent methods
        /// (LoadLocations, ShowUserLocation, ShowGpsGeoFenceMapOverlay) can act on _map.
        /// </summary>
        private readonly Subject<bool> _mapReadySub = new Subject<bool>();
        private readonly Subject<bool> _permissionResultSub = new Subject<bool>();
        private readonly Subject<bool> _locationEnabledSub = new Subject<bool>();
        private readonly Subject<object> _updateStageSub = new Subject<object>();
        private readonly Subject<object> _followTapSub = new Subject<object>();
        private readonly Subject<JobStage> _stageSelectedSub = new Subject<JobStage>();
        private readonly Subject<object> _customerTapped = new Subject<object>();
        private readonly Subject<object> _editTapped = new Subject<object>();
        private readonly Subject<object> _createQuoteTapped = new Subject<object>();
        /// <summary>
        /// Starts as visible, unlike the edit and update-stage flags, so the create-quote item
        /// shows unless ShowCreateQuoteOption(false) runs.
        /// </summary>
        private bool _createQuoteItemShow = true;

        /// <summary>
        /// BackTapSub
        /// </summary>
        IObservable<object> IJobDetailsIndexView.BackTapped { get { return _backTapSub; } }
        /// <summary>
        /// GeoFenceInfoTapSub
        /// </summary>
        IObservable<object> IJobDetailsIndexView.GeoFenceInfoTapped { get { return _geoFenceInfoTapSub; } }
        /// <summary>
        /// NavigationTapSub
        /// </summary>
        IObservable<object> IJobDetailsIndexView.NavigationTapped { get { return _navigationTapSub; } }
        /// <summary>
        /// ClockActionTapSub
        /// </summary>
        IObservable<object> IJobDetailsIndexView.ClockActionTapped { get { return _clockActionTapSub; } }
        /// <summary>
        /// LocationTapSub
        /// </summary>
        IObservable<GeocodeResult> IJobDetailsIndexView.LocationSelected { get { return _locationTapSub; } }
        /// <summary>
        /// MapReadyTapSub
        /// </summary>
        IObservable<bool> IJobDetailsIndexView.MapReady { get { return _mapReadySub; } }
        /// <summary>
        /// PermissionResult
        /// </summary>
        IObservable<bool> IJobDetailsIndexView.PermissionResult { get { return _permissionResultSub; } }
        /// <summary>
        /// LocationEnabled
        /// </summary>
        IObservable<bool> IJobDetailsIndexView.LocationEnabled { get { return _locationEnabledSub; } }
        /// <summary>
        /// UpdateStageMenuTapped
        /// </summary>
        IObservable<object> IJobDetailsIndexView.UpdateStageMenuTapped { get { return _updateStageSub; } }
        /// <summary>
        /// StageSelected
        /// </summary>
        IObservable<JobStage> IJobDetailsIndexView.StageSelected { get { return _stageSelectedSub; } }
        /// <summary>
        /// FollowTapped
        /// </summary>
        IObservable<object> IJobDetailsIndexView.FollowTapped { get { return _followTapSub; } }
        /// <summary>
        /// CustomerTapped
        /// </summary>
        IObservable<object> IJobDetailsIndexView.CustomerTapped { get { return _customerTapped; } }
        /// <summary>
        /// EditTapped
        /// </summary>
        IObservable<object> IJobDetailsIndexView.EditTapped { get { return _editTapped; } }
        /// <summary>
        /// CreateQuoteTapped
        /// </summary>
        IObservable<object> IJobDetailsIndexView.CreateQuoteTapped { get { return _createQuoteTapped; } }

        /// <summary>
        /// These [Inject] properties are populated by ServiceInjector.InjectProperties(this) at the
        /// start of OnCreateView, and everything below reads them after that point.
        /// </summary>
        [Inject]
        IReportingService _reportingService { get; set; }

        [Inject]
        IViewFactory _viewFactory { get; set; }

        [Inject]
        INetworkStatus _networkStatus { get; set; }

        /// <summary>
        /// Yields the current user. The permission methods act only when it returns an
        /// AuthenticatedUser whose Permissions is non-null; otherwise they return without emitting
        /// anything.
        /// </summary>
        [Inject]
        Func<User> _getUser { get; set; }

        /// <summary>
        /// Height in dp given to both the map container and the map frame. It is converted to
        /// pixels with Utils.DpToPx when locations load.
        /// </summary>
        private const int MapExpandedHeight = 220;
        /// <summary>
        /// Number of description lines shown before the text is collapsed to a read-more string.
        /// CollapseExpandTextView also uses it as the threshold that tells the collapsed state from
        /// the expanded one.
        /// </summary>
        private const int JobDescriptionMaxLines = 3;

        /// <summary>
        /// Maps each marker's Id to the location it was created from, so OnMarkerClick can hand
        /// back the GeocodeResult. It is cleared and rebuilt together with _markerList on each
        /// LoadLocations call.
        /// </summary>
        private readonly Dictionary<string, GeocodeResult> _markerLocations = new Dictionary<string, GeocodeResult>();
        /// <summary>
        /// Holds the marker objects themselves, so the previous set can be removed from the map
        /// before new pins are added.
        /// </summary>
        private readonly List<Marker> _markerList = new List<Marker>();
        private ProgressBar _progressBar;
        private GoogleMap _map;
        private FrameLayout _mapFrame;
        private RelativeLayout _mapContainer;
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
        private RecyclerView _stagesRecyclerView;
        private TextView _noStagesText;
        private NestedScrollView _nestedScrollContainer;
        private TextView _customerIconView;
        private TextView _customerNameTextView;
        private View _customerContainerView;
        private Button _geoFenceButton;
        /// <summary>
        /// Full, untruncated description. The TextView may hold the shortened read-more text
        /// instead, so both toggle directions rebuild their string from this field.
        /// </summary>
        private string _jobDescriptiontext;
        private IMenuItem _editItem;
        private IMenuItem _updateStageItem;
        private IMenuItem _followItem;
        private IMenuItem _createQuoteItem;
        /// <summary>
        /// Requested visibility for the edit and update-stage items. It is remembered because the
        /// Show*MenuItem setters can run before OnCreateOptionsMenu has created the items.
        /// </summary>
        private bool _editItemShow = false;
        private bool _updateStageItemShow = false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection runs before inflation, so the injected services exist by the time
            // OnViewReady wires listeners and reports errors.
            ServiceInjector.InjectProperties(this);
            var view = inflater.Inflate(Resource.Layout.job_details_index_view, container, false);

            return view;
        }

        public override void OnStop()
        {
            var activity = Activity as MainActivity;
            // Hands the activity its own toolbar back when this screen stops. OnResume installs
            // this fragment's toolbar again, so the swap lasts only while the screen is in the
            // foreground.
            activity?.RestoreToolbar();

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            
            var activity = Activity as MainActivity;
            // Runs after base.OnResume on every return to the screen, and reuses the toolbar found
            // in OnViewReady.
            activity?.ReplaceToolbar(toolbar: _toolbar, resourceId: null);
        }
        
        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // Any exception while finding views or wiring listeners is caught. It is reported
            // through _reportingService and shown to the user as a generic short toast instead of
            // propagating.
            try
            {
                _toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
                _toolbar.Title = string.Empty;
                _mapContainer = view.FindViewById<RelativeLayout>(Resource.Id.job_details_index__map_container);
                _mapFrame = view.FindViewById<FrameLayout>(Resource.Id.job_details_index__map_frame);
                _descContainer = view.FindViewById<RelativeLayout>(Resource.Id.job_details_index__desc_container);
                _jobName = view.FindViewById<TextView>(Resource.Id.job_details_index__job_name);
                _jobNumber = view.FindViewById<TextView>(Resource.Id.job_details_index__job_number);
                _addressLabel = view.FindViewById<TextView>(Resource.Id.job_details_index__job_address_text);
                _jobDescription = view.FindViewById<TextView>(Resource.Id.job_details_index__job_description);
                _progressBar = view.FindViewById<ProgressBar>(Resource.Id.job_details_index__progress_bar);
                _clockInButton = view.FindViewById<Button>(Resource.Id.job_details_index__clockin_button);
                _switchButton = view.FindViewById<Button>(Resource.Id.job_details_index__switch_button);
                _toolbarJobColorView = view.FindViewById<View>(Resource.Id.toolbar_job_color_view);
                _headerJobColorView = view.FindViewById<View>(Resource.Id.job_detail_header_color_view);
                _buttonsContainer = view.FindViewById<ViewGroup>(Resource.Id.button_container);
                _jobStage = view.FindViewById<TextView>(Resource.Id.job_details_index__job_stage);
                _nestedScrollContainer = view.FindViewById<NestedScrollView>(Resource.Id.nested_scroll_view);
                _customerContainerView = view.FindViewById<View>(Resource.Id.job_details__index_customer_view);
                _customerIconView = view.FindViewById<TextView>(Resource.Id.job_details_index__customer_icon);
                _customerNameTextView = view.FindViewById<TextView>(Resource.Id.job_details_index__customer_text);
                _getDirectionsLabel = view.FindViewById<TextView>(Resource.Id.job_details_index__get_directions_text);
                _geoFenceButton = view.FindViewById<Button>(Resource.Id.job_details_index__geofence_button);

                // The stage picker is a single BottomSheetDialog built here and reused. LoadStages
                // refills its adapter and opens or closes it.
                var updateStagedialogView = LayoutInflater.Inflate(Resource.Layout.job_stage_bottomsheet_view, null);
                _bottomSheetDialog = new BottomSheetDialog(Context);
                _bottomSheetDialog.SetContentView(updateStagedialogView);
                _stagesRecyclerView = updateStagedialogView.FindViewById<RecyclerView>(Resource.Id.job_stage_recyclerview);
                _noStagesText = updateStagedialogView.FindViewById<TextView>(Resource.Id.job_stage_no_stage_text);
                
                // Picking a stage forwards it to StageSelected and dismisses the sheet, so one tap
                // both reports the choice and closes the picker.
                _stagesAdapter = new JobStagesAdapter(selectedStage =>
                {
                    _stageSelectedSub.OnNext(selectedStage);
                    _bottomSheetDialog.Dismiss();
                });

                _stagesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
                dividerItemDecoration.Drawable =  Context.GetDrawable(Resource.Color.material_color_grey_1);
                _stagesRecyclerView.AddItemDecoration(dividerItemDecoration);
                _stagesRecyclerView.SetAdapter(_stagesAdapter);
                
                // The get-directions and customer taps send the fragment itself as the event
                // value. The clock and geofence buttons send the tapped view instead.
                _getDirectionsLabel.SetOnClickListener(new OnClickListener(v =>
                {
                    _navigationTapSub.OnNext(this);
                }));

                // The clock-in and switch buttons feed the same ClockActionTapped stream, told
                // apart only by the view passed. ShowClockInButton and ShowSwitchButton keep just
                // one of them visible.
                _clockInButton.SetOnClickListener(new OnClickListener(v =>
                {
                    _clockActionTapSub.OnNext(v);
                }));

                _switchButton.SetOnClickListener(new OnClickListener(v =>
                {
                    _clockActionTapSub.OnNext(v);
                }));

                // A tap on the description toggles between the truncated text and the full text.
                _jobDescription.Click += (sender, args) =>
                {
                    CollapseExpandTextView();
                };

                _geoFenceButton.SetOnClickListener(new OnClickListener(v => 
                {
                    _geoFenceInfoTapSub.OnNext(v);
                }));

                _customerContainerView.SetOnClickListener(new OnClickListener(v =>
                {
                    _customerTapped.OnNext(this);
                }));

                // Marker lookups are reset, and the map frame and directions label stay hidden
                // until LoadLocations supplies locations.
                _markerLocations.Clear();
                _markerList.Clear();
                _mapFrame.Visibility = ViewStates.Gone;
                _getDirectionsLabel.Visibility = ViewStates.Gone;
                
                // Setting HasOptionsMenu makes the fragment take part in the options menu, which
                // is what causes OnCreateOptionsMenu and OnOptionsItemSelected to be called.
                HasOptionsMenu = true;
                
                _geoFenceButton.Text = LocalizedStrings.Geofence;
                _getDirectionsLabel.Text = LocalizedStrings.GetDirections;
                _clockInButton.Text = LocalizedStrings.ClockIn;
                _switchButton.Text = LocalizedStrings.Switch;
                _noStagesText.Text = LocalizedStrings.NoStagesExistYet;

                // The header is looked up through the dialog because it belongs to the bottom
                // sheet layout, not to the fragment's view.
                var bottomSheetHeader = _bottomSheetDialog.FindViewById<TextView>(Resource.Id.job_stage_header);
                bottomSheetHeader.Text = LocalizedStrings.UpdateStage;
            }
            catch (Exception ex)
            {
                Toast.MakeText(Context, LocalizedStrings.SorryButAnErrorHasOccurred, ToastLength.Short)?.Show();
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Edit, update-stage and create-quote visibility come from the stored flags, so a setter
        /// that ran before the menu existed still takes effect. The follow item gets the default
        /// Follow title here, and UpdateFollowText can replace it afterwards.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.job_details_index, menu);
            
            _editItem = menu.FindItem(Resource.Id.menu_job_details_edit);
            _editItem.SetTitle(LocalizedStrings.Edit);
            _editItem.SetVisible(_editItemShow);
            
            _updateStageItem = menu.FindItem(Resource.Id.menu_job_details_add_job_stage);
            _updateStageItem.SetTitle(LocalizedStrings.UpdateStage);
            _updateStageItem.SetVisible(_updateStageItemShow);
            
            _followItem = menu.FindItem(Resource.Id.menu_job_details_follow);
            _followItem.SetTitle(LocalizedStrings.Follow);
            
            _createQuoteItem = menu.FindItem(Resource.Id.menu_job_details_create_quote);
            _createQuoteItem.SetTitle(LocalizedStrings.CreateQuote);
            _createQuoteItem.SetVisible(_createQuoteItemShow);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Resource ids are read into locals and compared one by one. Each match emits the
            // fragment on its subject, and every path, including an unmatched id, returns false.
            int menu_update_stage = Resource.Id.menu_job_details_add_job_stage;
            int menu_follow = Resource.Id.menu_job_details_follow;
            int menu_edit = Resource.Id.menu_job_details_edit;
            int menu_create_quote = Resource.Id.menu_job_details_create_quote;
            
            if (item.ItemId == menu_update_stage)
            {
                _updateStageSub.OnNext(this);
                return false;
            }

            if (item.ItemId == menu_follow)
            {
                _followTapSub.OnNext(this);
                return false;
            }

            if (item.ItemId == menu_edit)
            {
                _editTapped.OnNext(this);
                return false;
            }

            if (item.ItemId == menu_create_quote)
            {
                _createQuoteTapped.OnNext(this);
                return false;
            }
            return false;
        }

        public override void OnError(string message)
        {
            // Wrapped in RunOnUiThread so it can be called from any thread. Nothing is shown when
            // the fragment has no activity.
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long)?.Show();
            });
        }

        public void ScrollToY(float y)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The float offset is truncated to whole pixels before scrolling; for example,
                // 152.8 becomes 152. The horizontal position is always 0.
                _nestedScrollContainer.SmoothScrollTo(0, (int)y);
            });
        }

        /// <summary>
        /// Returns true right away; the fragment swap itself happens later on the UI thread. The
        /// communication tabs get comments for this job plus contact and quote handlers that push
        /// detail screens, and they load into the communication container.
        /// </summary>
        bool IJobDetailsIndexView.ShowCommunication(int jobId, int? commentId, int? customerId)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Comments are scoped to CommentAssociationType.Job with this job's id. The
                // optional comment and customer ids are passed through unchanged.
                var commentParams = new CommentEntityParams(CommentAssociationType.Job, jobId, null, commentId, customerId, null, null);

                var contactParams = new ContactEntityParams(selectedContact =>
                {
                    var contactDetailsFragment = _viewFactory.GetView<IContactDetails>(selectedContact.Contact.Id) as ContactDetailsFragment;
                    NavigationHelper.Push(contactDetailsFragment, "contact_details", LocalizedStrings.ContactDetails);
                });

                var quoteParams = new QuoteEntityParams(selectedQuote =>
                {
                    // Quote details require connectivity. With no internet only a toast appears
                    // and nothing is pushed.
                    if (!_networkStatus.GetInternetReachability())
                    {
                        Toast.MakeText(Context, LocalizedStrings.SorryANetworkConnectionIsRequiredToViewAQuote, ToastLength.Short)?.Show();
                        return;
                    }

                    var quoteDetailsParam = new QuoteDetailsViewParam(selectedQuote.Quote.Id, CommunicationTabId.Default);
                    var quoteDetailsFragment = _viewFactory.GetView<IQuoteDetailsView>(quoteDetailsParam) as QuoteDetailsFragment;
                    NavigationHelper.Push(quoteDetailsFragment, "quote_details", LocalizedStrings.QuoteDetails);
                });

                var invoiceParams = new InvoiceEntityParams(selectedInvoice => { });

                var entityParams = new EntityParamsCollection(commentParams, null, contactParams, quoteParams, invoiceParams);
                // The buttons container travels alongside the entity parameters as the second item
                // of the tuple given to the view factory.
                var communicationParams = new Tuple<EntityParamsCollection, object>(entityParams, _buttonsContainer);
                var communicationFragment = _viewFactory.GetView<ICommunicationIndexView>(communicationParams);

                // CommitAllowingStateLoss lets the replace run even after the activity's state has
                // been saved. The trade-off is that the change may not survive state restoration.
                ChildFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.job_detail_communication_container, communicationFragment as CommunicationIndexFragment, "jobdetails_tabs")
                    .CommitAllowingStateLoss();
            });

            return true;
        }

        /// <summary>
        /// Places a new SupportMapFragment in the map frame and requests the map asynchronously.
        /// The GoogleMap arrives later in OnMapReady, so the map-dependent methods have to wait for
        /// MapReady.
        /// </summary>
        public void SetupMap()
        {
            // The map fragment is cast to the AndroidX Fragment type for the child transaction,
            // then cast back to SupportMapFragment to call GetMapAsync with this fragment as the
            // callback.
            var mapFragment = new SupportMapFragment().JavaCast<AndroidX.Fragment.App.Fragment>();
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.job_details_index__map_frame, mapFragment).Commit();
            var mapSupportFragment = mapFragment.JavaCast<SupportMapFragment>();
            mapSupportFragment.GetMapAsync(this);
        }

        bool GoogleMap.IOnMarkerClickListener.OnMarkerClick(Marker marker)
        {
            // Every marker on _map is added in LoadLocations, which records its Id, so the lookup
            // finds the matching location. Returning false leaves the map's default marker click
            // handling in place.
            var selectedLocation = _markerLocations[marker.Id];
            _locationTapSub.OnNext(selectedLocation);

            return false;
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            // Stores the map and registers this fragment for marker clicks. Pinch-zoom and pan
            // gestures are turned off, so zooming happens only through the on-screen controls. The
            // final OnNext(true) tells subscribers the map is usable.
            _map = googleMap;
            _map.SetOnMarkerClickListener(this);
            _map.UiSettings.ZoomControlsEnabled = true;
            _map.UiSettings.ZoomGesturesEnabled = false;
            _map.UiSettings.ScrollGesturesEnabled = false;
            _map.UiSettings.CompassEnabled = true;
            _map.UiSettings.IndoorLevelPickerEnabled = true;
            _map.UiSettings.MapToolbarEnabled = false;
            _mapReadySub.OnNext(true);
        }

        void IJobDetailsIndexView.SetJobColor(string color)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Color.ParseColor accepts forms such as #RRGGBB or #AARRGGBB and throws for an
                // unparseable string. The same colour fills both the toolbar strip and the header
                // strip.
                _toolbarJobColorView.SetBackgroundColor(Color.ParseColor(color));
                _headerJobColorView.SetBackgroundColor(Color.ParseColor(color));
            });
        }

        void IJobDetailsIndexView.LoadLocations(IEnumerable<GeocodeResult> geocodeResultList)
        {
            // Needs a ready map and at least one location. The camera target is read from element
            // 0, and _map is used without a null check.
            Activity?.RunOnUiThread(() =>
            {
                _mapContainer.Visibility = ViewStates.Visible;
                // Both the container and the frame get the expanded height in pixels, and
                // RequestLayout makes the new height apply.
                _mapContainer.LayoutParameters.Height = Utils.DpToPx(Context, MapExpandedHeight);
                _mapContainer.RequestLayout();

                _getDirectionsLabel.Visibility = ViewStates.Visible;
                _mapFrame.Visibility = ViewStates.Visible;
                _mapFrame.LayoutParameters.Height = Utils.DpToPx(Context, MapExpandedHeight);
                _mapFrame.RequestLayout();
                
                //For the initial camera setup level on the map to have its normal level of zoom (16f).
                //For jobs with more locations level of zoom is changed to a more larger (5f) so that all the locations are in the view.
                float zoom = geocodeResultList.Count() == 1 ? 16f : 5f;
                // The camera always centres on the first location, whatever the count. For
                // example, with three locations the zoom is 5 and the view centres on item 0, not
                // on the midpoint of the three.
                var latLng = new LatLng(geocodeResultList.ElementAt(0).Latitude, geocodeResultList.ElementAt(0).Longitude);
                var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(latLng, zoom);

                // The old pins are removed from the map and both lookups are cleared first, so a
                // repeat call replaces the pins instead of stacking a second set.
                foreach (var marker in _markerList)
                {
                    marker.Remove();
                }

                _markerLocations.Clear();
                _markerList.Clear();

                foreach (var item in geocodeResultList)
                {
                    var markerLatLng = new LatLng(item.Latitude, item.Longitude);
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker());
                    markerOptions.SetPosition(markerLatLng);

                    var newMarker = _map.AddMarker(markerOptions);
                    // The new marker's Id is the key OnMarkerClick uses to get back to this
                    // GeocodeResult.
                    _markerLocations.Add(newMarker.Id, item);
                    _markerList.Add(newMarker);
                }

                // The camera moves only after all pins are placed, using the zoom chosen above: 16
                // for exactly one location, 5 for two or more.
                _map.MoveCamera(cameraUpdate);
            });
        }

        void IJobDetailsIndexView.SetAddress(string address)
        {
            Activity?.RunOnUiThread(() =>
            {
                // An address that is null, empty or whitespace-only counts as missing and hides
                // the label.
                if (string.IsNullOrWhiteSpace(address))
                {
                    _addressLabel.Visibility = ViewStates.Gone;
                    _addressLabel.Text = string.Empty;
                }
                else
	            {
                    _addressLabel.Visibility = ViewStates.Visible;
                    _addressLabel.Text = address;
                }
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
                // The label is made visible on every call, even when the number is empty.
                _jobNumber.Visibility = ViewStates.Visible;
            });
        }

        void IJobDetailsIndexView.SetJobDescription(string jobDescription)
        {
            Activity?.RunOnUiThread(() =>
            {
                _descContainer.Visibility = ViewStates.Visible;
                _jobDescription.Text = jobDescription;
                // The full text is stored so CollapseExpandTextView can later rebuild the
                // read-more and read-less strings from it.
                _jobDescriptiontext = jobDescription;

                //Set the job description to textview directly do so that we can get line count later and collapse the text
                //if line count exceeds 3 lines.
                //Use 'Post' to wait till the job description have been applied to the textview.
                _jobDescription.SetText(jobDescription, TextView.BufferType.Normal);
                _jobDescription.Post(() =>
                {
                    // Example: a description that lays out in five lines gives LineCount 5, above
                    // the limit of 3, so the spannable read-more version from
                    // Utils.GetReadMoreString replaces it. A two-line description stays as set.
                    if (_jobDescription.LineCount > JobDescriptionMaxLines)
                    {
                        _jobDescription.SetText(Utils
                            .GetReadMoreString(Context, _jobDescription, jobDescription, JobDescriptionMaxLines),
                            TextView.BufferType.Spannable);
                    }
                });
            });
        }

        void IJobDetailsIndexView.ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Only the progress bar's visibility changes; the message text is not placed in
                // any view.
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
                // The switch and clock-in buttons are shown one at a time: each of these two Show
                // methods makes one visible and hides the other.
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
                var alert = Dialogs.SimpleAlert(Context, title, body, actionString);
                alert.Show();
            });
        }

        void IJobDetailsIndexView.PopView()
        {
            // Unlike the setters, the navigation calls here and below are not wrapped in
            // RunOnUiThread. They run on the calling thread.
            NavigationHelper.Pop();
        }

        void IJobDetailsIndexView.PopToRoot()
        {
            NavigationHelper.PopToRoot();
        }

        void IJobDetailsIndexView.ShowPermissionDetails()
        {
            // Returns without any effect when there is no authenticated user with permissions.
            // LocationServicesRequired selects the GPSTrak permission screen, otherwise SelfCheck,
            // and whatever the pushed screen reports is forwarded to PermissionResult.
            if (!(_getUser.Invoke() is AuthenticatedUser user) || user.Permissions == null)
                return;

            var viewParams = new PermissionDetailsParams
            {
                PermissionType = user.Permissions.LocationServicesRequired
                                     ? PermissionType.GPSTrak
                                     : PermissionType.SelfCheck,
                OnPermissionAction = result =>
                {
                    _permissionResultSub.OnNext(result);
                },
                ShowBackButton = true,
                IsGPSTrakEnabled = user.Permissions.GpsTrakEnabled,
                IsLocationRequired = user.Permissions.LocationServicesRequired
            };

            var permissionIndexFragment = _viewFactory.GetView<IPermissionDetailsView>(viewParams) as Features.TimeTracking.PermissionDetailsIndexFragment;
            NavigationHelper.Push(permissionIndexFragment, "permission_details", LocalizedStrings.PermissionDetails);
        }

        void IJobDetailsIndexView.CheckLocationPermissions()
        {
            // Without an authenticated user with permissions, nothing is emitted, so
            // LocationEnabled subscribers get no value from this call.
            if (!(_getUser.Invoke() is AuthenticatedUser user) || user.Permissions == null)
                return;

            var permissions = new[]
            {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessBackgroundLocation
            };
            var deniedPermissions = PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);
            // Emits true only when neither fine nor background location is returned as denied. If
            // either one is, it emits false.
            _locationEnabledSub.OnNext(deniedPermissions.IsNullOrEmpty());
        }

        void IJobDetailsIndexView.ShowLocationSettingsDialog(string title, string message, string okText, string cancelText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Only the OK action is given a handler, and it opens the system location source
                // settings.
                void OnOkClicked()
                {
                    ShowLocationSettingsIntent();
                }

                var alert = Dialogs.SimpleConfirm(Context, title, message, okText, OnOkClicked, cancelText);
                alert.Show();
            });
        }

        void IJobDetailsIndexView.ShowTaskPicker(TaskPickerParams paramz)
        {
            var taskPickerIndexFragment = _viewFactory.GetPickerView<ITaskPickerView, TaskPickerItem>(paramz) as Features.TaskPicker.TaskPickerFragment;
            NavigationHelper.Push(taskPickerIndexFragment, "task_picker", LocalizedStrings.SelectATask);
        }

        void IJobDetailsIndexView.ShowWarning(string errorHeader, string errorBody)
        {
            Activity?.RunOnUiThread(() =>
            {
                var alert = Dialogs.SimpleAlert(Context, errorHeader, errorBody, null);
                alert.Show();
            });
        }

        private void ShowLocationSettingsIntent()
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            // NewTask is needed because the intent starts from the application context rather than
            // from an Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.ApplicationContext.StartActivity(intent);
        }

        void IJobDetailsIndexView.SetJobStage(string jobStage)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Unlike SetAddress, only a null or empty stage hides the label; a whitespace-only
                // stage stays visible.
                if (string.IsNullOrEmpty(jobStage))
                {
                    _jobStage.Visibility = ViewStates.Gone;
                    _jobStage.Text = string.Empty;
                }
                else
                {
                    _jobStage.Visibility = ViewStates.Visible;
                    _jobStage.Text = jobStage;
                }
            });
        }

        void IJobDetailsIndexView.LoadStages(IEnumerable<JobStage> stages, JobStage currentStage)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The adapter always receives the new stages and the current stage before the
                // sheet opens or closes. When the list is null or empty, the list is hidden and
                // the no-stages text shows instead.
                _stagesAdapter.SetData(stages, currentStage);
                _stagesAdapter.NotifyDataSetChanged();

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

                // Behaves as a toggle: a call while the sheet is open closes it and returns, and a
                // call while it is closed creates and shows it.
                if (_bottomSheetDialog.IsShowing)
                {
                    _bottomSheetDialog.Dismiss();
                    return;
                }

                _bottomSheetDialog.Create();
                _bottomSheetDialog.Show();
            });
        }

        public void ShowEditMenuItem(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The item is updated right away when the menu exists, and the value is stored for
                // OnCreateOptionsMenu either way. ShowUpdateStageMenuItem and
                // ShowCreateQuoteOption follow the same pattern.
                _editItem?.SetVisible(show);
                _editItemShow = show;
            });
        }

        void IJobDetailsIndexView.ShowUpdateStageMenuItem(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _updateStageItem?.SetVisible(show);
                _updateStageItemShow = show;
            });
        }

        public void ShowCreateQuoteOption(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _createQuoteItem?.SetVisible(show);
                _createQuoteItemShow = show;
            });
        }

        void IJobDetailsIndexView.UpdateFollowText(string followText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Takes effect only when the menu already exists; unlike the visibility setters,
                // no value is stored for later.
                _followItem?.SetTitle(followText);
            });
        }

        void IJobDetailsIndexView.ShowConfirmationMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short)?.Show();
            });
        }

        void IJobDetailsIndexView.SetCustomerDetails(CustomerType customerType, string customerName, bool showBorder)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Makes the customer row visible and sets the name. The border is cleared only
                // when showBorder is false.
                _customerContainerView.Visibility = ViewStates.Visible;

                _customerNameTextView.Text = customerName;

                if (!showBorder)
                {
                    _customerContainerView.Background = null;
                }
                
                // Client gets the person icon string and Vendor the briefcase one. Any other type
                // leaves the icon text as it was.
                switch (customerType)
                {
                    case CustomerType.Client:
                        _customerIconView.Text = Resources.GetString(Resource.String.icon_person);
                        break;
                    case CustomerType.Vendor:
                        _customerIconView.Text = Resources.GetString(Resource.String.icon_briefcase);
                        break;
                }
            });
        }

        /// <summary>
        /// The current line count decides the direction. At or under three lines the text is
        /// treated as collapsed and is expanded with the read-less string; above three it is
        /// collapsed again with the read-more string. Example: a six-line description shows first
        /// as three lines, a tap sees 3 ≤ 3 and expands to six, and the next tap sees 6 &gt; 3 and
        /// collapses.
        /// </summary>
        private void CollapseExpandTextView()
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_jobDescription.LineCount <= JobDescriptionMaxLines)
                {
                    _jobDescription.Post(() =>
                    {
                        // SetSingleLine(false) removes any single-line limit, so the full text can
                        // wrap over as many lines as it needs.
                        _jobDescription.SetSingleLine(false);
                        _jobDescription.SetText(Utils.GetReadLessString(Context, _jobDescriptiontext),
                            TextView.BufferType.Spannable);
                    });
                }
                else
                {
                    // The collapse step posts its update, so the read-more string is built against
                    // the TextView as it currently lays out.
                    _jobDescription.Post(() =>
                    {
                        _jobDescription.SetText(
                            Utils.GetReadMoreString(Context, _jobDescription, _jobDescriptiontext,
                                JobDescriptionMaxLines),
                            TextView.BufferType.Spannable);
                    });
                }
            });
        }

        void IJobDetailsIndexView.ShowCustomerDetials(CustomerDetailsViewParam paramz)
        {
            // The detail screens here and below are resolved through the view factory, cast to
            // their concrete fragment type and pushed with a fixed tag and a localized title.
            var customerDetailsView = _viewFactory.GetView<ICustomerDetails>(paramz)
                as CustomerDetailsFragment;

            NavigationHelper.Push(customerDetailsView, "customer_details", LocalizedStrings.CustomerDetails);
        }

        void IJobDetailsIndexView.ShowGpsGeoFenceInfo()
        {
            var geofenceInfoFragment = _viewFactory.GetView<IGeofenceInfoView>() as GeoFenceInfoFragment;

            NavigationHelper.Push(geofenceInfoFragment, "geofence_info", LocalizedStrings.GeofenceDetails);
        }

        void IJobDetailsIndexView.ShowGpsGeoFenceButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The geofence button is hidden with Gone rather than Invisible, so it takes up no
                // space when off.
                _geoFenceButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        void IJobDetailsIndexView.ShowUserLocation(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Before OnMapReady has stored the map this does nothing. Turning the my-location
                // layer on requires location permission to be granted.
                if (_map != null)
                {
                    _map.MyLocationEnabled = show;
                }
            });
        }

        void IJobDetailsIndexView.ShowGpsGeoFenceMapOverlay(Geofence geofence)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Does nothing until the map exists. Each call adds a further circle, centred on
                // the geofence, with Radius in metres, a 5-pixel stroke and the Yellow and
                // Yellow_15_Percent colour resources.
                if (_map != null)
                {
                    _map.AddCircle(new CircleOptions()
                        .InvokeCenter(new LatLng(geofence.Latitude, geofence.Longitude))
                        .InvokeRadius(geofence.Radius)
                        .InvokeStrokeColor((int)Utils.GetResourceColor(Context, Resource.Color.Yellow))
                        .InvokeStrokeWidth(5)
                        .InvokeFillColor((int)Utils.GetResourceColor(Context, Resource.Color.Yellow_15_Percent)));
                }
            });
        }
        
        public void ShowEditJob(JobTaskAddViewParam paramz)
        {
            // The job add fragment is built from paramz and pushed under the EditJob title.
            var addJobFragment = _viewFactory.GetView<IJobAddView>(paramz) as Features.TimeTracking.JobAdd.JobAddFragment;

            NavigationHelper.Push(addJobFragment, "add_job", LocalizedStrings.EditJob);
        }

        public void PresentCustomerPicker(CustomerPickerParam paramz)
        {
            // Uses Activity without a null check, so it expects the fragment to be attached when
            // called.
            Activity.RunOnUiThread(() =>
            {
                var customerPickerFragment = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(paramz) as Features.Customer.CustomerPickerFragment;
                NavigationHelper.Push(customerPickerFragment, "customer_search",
                    LocalizedStrings.Customers);
            });
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            // Pushes the given view as a DrivenFragment under the tag and title the caller chose.
            NavigationHelper.Push(view as DrivenFragment, tag, title);
        }
    }
}
