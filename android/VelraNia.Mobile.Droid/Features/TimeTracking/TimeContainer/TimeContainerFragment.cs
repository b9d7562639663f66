/*
 * A time-tracking container that implements ITimeContainerView. It hosts a sync indicator, a GPS
 * primer indicator, a network/location-off panel and a swappable main area as child fragments, and
 * it pushes other screens through NavigationHelper. Actions from the toolbar, the child fragments
 * and the pickers are funnelled into private subjects that are exposed as observables for
 * subscribers. Services are injected in OnCreate, the sync and GPS children are created in
 * OnCreateView, and the container views are looked up in OnViewReady, so methods that touch those
 * fields depend on that order. Most view updates run on the UI thread through the activity and are
 * skipped when no activity is attached.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Mobile.Droid.Features.TimeTracking.SyncIndicator;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.TimeTracking.ClockIn;
using VelraNia.Mobile.UI.TimeTracking.ClockIn.Views;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;
using VelraNia.Mobile.UI.TimeTracking.Timeline;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobPicker;
using VelraNia.Mobile.Droid.Features.JobSearch;
using VelraNia.Mobile.Droid.Features.TaskPicker;
using VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock;
using VelraNia.Mobile.UI.TimeTracking.Help;
using VelraNia.Mobile.Droid.Features.TimeTracking.ClockInView;
using VelraNia.Mobile.Droid.Features.TimeTracking.NetworkLocationOff;
using VelraNia.Mobile.Droid.Features.TimeTracking.Help;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Droid.Navigation;
using AndroidX.Fragment.App;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.Droid.Customer;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TimeContainer
{
    public class TimeContainerFragment : DrivenFragment, ITimeContainerView
    {
        /// <summary>
        /// These services are filled by ServiceInjector.InjectProperties in OnCreate and stay null
        /// until then.
        /// </summary>
        [Inject] private IViewFactory ViewFactory { get; set; }
        [Inject] private IJobHelper JobHelper { get; set; }
        [Inject] private IPickerHelper PickerHelper { get; set; }
        [Inject] private IDialogsFactory DialogsFactory { get; set; }
        [Inject] private INetworkStatus NetworkStatus { get; set; }


        /// <summary>
        /// Each subject is the only source behind its matching public observable. The sync and GPS
        /// subjects are handed to child fragments so their taps emit here directly.
        /// </summary>
        private readonly Subject<object> _searchPressed = new Subject<object>();
        private readonly Subject<object> _onLocationOffViewPressed = new Subject<object>();
        private readonly Subject<Job> _onJobSelected = new Subject<Job>();
        private readonly Subject<TaskCode> _onTaskSelected = new Subject<TaskCode>();
        private readonly Subject<object> _syncBtnTapped = new Subject<object>();
        private readonly Subject<object> _timelineBtnTapped = new Subject<object>();
        private readonly Subject<object> _gpsPrimerRetryTapped = new Subject<object>();
        
        private FrameLayout _syncContainer;
        private FrameLayout _gpsPrimerContainer;
        private FrameLayout _locationOffContainer;

        private SyncIndicatorFragment _syncIndicatorFragment;
        private GpsPrimerIndicatorFragment _gpsPrimerFragment;


        public IObservable<object> SearchPressed => _searchPressed;
        public IObservable<Job> OnJobSelected => _onJobSelected;
        public IObservable<TaskCode> OnTaskSelected => _onTaskSelected;

        public IObservable<object> OnLocationOffPressed => _onLocationOffViewPressed;

        public IObservable<object> SyncBtnTapped => _syncBtnTapped;

        public IObservable<object> TimelineBtnTapped => _timelineBtnTapped;

        public IObservable<object> GpsPrimerRetryBtnTapped => _gpsPrimerRetryTapped;

        /// <summary>
        /// The explicit implementation maps ITaggedView.Tag to the Android fragment tag.
        /// </summary>
        string ITaggedView.Tag => base.Tag;

        /// <summary>
        /// Ignores containerTag and returns this fragment for every tag.
        /// </summary>
        public ITaggedView GetView(string containerTag)
        {
            return this;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Injection runs after base.OnCreate and before any view callback, because the later
            // view methods use the injected services.
            ServiceInjector.InjectProperties(this);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The children are created and wired to this fragment's subjects before they are
            // added. Their button taps therefore reach SyncBtnTapped and GpsPrimerRetryBtnTapped.
            _syncIndicatorFragment = SyncIndicatorFragment.CreateInstance();
            _syncIndicatorFragment.SyncButtonTapped = _syncBtnTapped;

            // Commit is asynchronous, so the replace runs after this method returns, when the
            // inflated layout below supplies the placeholder container. Each replace also adds a
            // back stack entry.
            ChildFragmentManager.BeginTransaction()
                .AddToBackStack(default(string))
                .Replace(Resource.Id.time_container_sync_placeholder, _syncIndicatorFragment, "sync_indicator")
                .Commit();

            _gpsPrimerFragment = GpsPrimerIndicatorFragment.CreateInstance();
            _gpsPrimerFragment.RetryTappedSub = _gpsPrimerRetryTapped;

            ChildFragmentManager.BeginTransaction()
                .AddToBackStack(default(string))
                .Replace(Resource.Id.time_container_gpsprimer_placeholder, _gpsPrimerFragment, "gps_indicator")
                .Commit();

            return inflater.Inflate(Resource.Layout.fragment_time_container, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // Without HasOptionsMenu the search menu is never inflated and OnOptionsItemSelected
            // is not called.
            HasOptionsMenu = true;
            _syncContainer = view.FindViewById<FrameLayout>(Resource.Id.time_container_sync_placeholder);
            _locationOffContainer = view.FindViewById<FrameLayout>(Resource.Id.time_container_location_placeholder);
            _gpsPrimerContainer = view.FindViewById<FrameLayout>(Resource.Id.time_container_gpsprimer_placeholder);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_timeclock_search, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the search item emits. Every item still falls through to the base handler,
            // which supplies the return value.
            if (item.ItemId == Resource.Id.toolbar_timeclock_search)
            {
                _searchPressed.OnNext(this);
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnError(string message)
        {
            // Activity is null while the fragment is detached, and the ?. then drops the message
            // instead of throwing.
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        #region [ ITimeContainerView ]

        public void PushJobPickerView()
        {
            // The loader runs PickerHelper.GetJobItems on a thread-pool thread through Task.Run.
            // The selection callback forwards only the item's Job to OnJobSelected.
            var param = new JobPickerParams(async () =>
                {
                    return await Task.Run(async () =>
                    {
                        return await PickerHelper.GetJobItems(true, PickerType.JobPicker);
                    });
                }, j =>
                    {
                        _onJobSelected.OnNext(j.Job);
                    }, null, null);

            var jobPickerView = ViewFactory.GetPickerView<IJobPickerView, JobPickerItem>(param) as JobPickerFragment;
            NavigationHelper.Push(jobPickerView, "job_picker", "Select a Job");
        }

        public void PushSyncIndicatorView(SyncStatus syncStatus, string statusText)
        {
            // The sync button shows only when the device is online and the status is Unsync. For
            // example, Unsync while offline still hides it. The image and text are updated in
            // every case.
            if (NetworkStatus.GetInternetReachability())
            {
                ShowSyncBtn(syncStatus == SyncStatus.Unsync);
            }
            else
            {
                ShowSyncBtn(false);
            }
            ShowStatusimage(syncStatus);
            ShowStatusText(statusText);
        }

        public void PushTimeLineView()
        {
            var tmView = ViewFactory.GetView<ITimelineView>() as TimelineFragment;
            NavigationHelper.Push(tmView, "timeline", "");
        }
        #endregion

        #region [ View Management ]

        public void SetView(ITaggedView injectee, string containerTag)
        {
        }

        public void ShowSyncIndicatorView(bool show)
        {
            Activity?.RunOnUiThread(() => 
            {
                // This relies on OnViewReady having assigned the container.
                _syncContainer.Visibility = (show) ? ViewStates.Visible : ViewStates.Gone;
            }
            );
        }

        public void ShowLocationSettingsDialog(string title, string message, string okText, string cancelText)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The confirm callback opens the system location settings screen.
                Dialogs.SimpleConfirm(Context, title, message, okText, () =>
                {
                    ShowLocationSettingsIntent();
                }, cancelText).Show();
            });
        }

        public void PushJobDetails(JobDetailsViewParams paramz)
        {
            var jobDetailsIndexView = ViewFactory.GetView<IJobDetailsIndexView>(paramz) as JobDetailsIndexFragment;
            NavigationHelper.Push(jobDetailsIndexView, "job_details", "");
        }

        public void PushJobSearchView(JobSearchViewParams param)
        {
            var view = ViewFactory.GetPickerView<IJobSearchIndexView, JobPickerItem>(param) as JobSearchIndexFragment;
            NavigationHelper.Push(view, "job_search", "");
        }

        public void PushTaskPickerView(TaskPickerParams param)
        {
            var taskPicker = ViewFactory.GetPickerView<ITaskPickerView, TaskPickerItem>(param) as TaskPickerFragment;
            NavigationHelper.Push(taskPicker, "task_picker", "Select a Task");
        }

        public void PushJobCustomerContainerView(JobCustomerContainerViewParam paramz)
        {
            var view = ViewFactory.GetView<IJobCustomerContainerView>(paramz) as Fragment;
            NavigationHelper.Push(view, "job_customer_search", "");
        }

        public void PushCustomerDetailsView(CustomerDetailsViewParam paramz)
        {
            var customerDetailsView = ViewFactory.GetView<ICustomerDetails>(paramz) as CustomerDetailsFragment;
            NavigationHelper.Push(customerDetailsView, "customer_details", LocalizedStrings.CustomerDetails);
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public void ShowAnnouncement()
        {
            var view = ViewFactory.GetView<IAnnouncementView>() as Fragment;
            NavigationHelper.Push(view, "announcement", "");
        }

        public void PopToRoot()
        {
            // Popping is run on the UI thread here, whereas the Push methods call NavigationHelper
            // on the caller's thread.
            Activity?.RunOnUiThread(() =>
            {
                NavigationHelper.PopToRoot();
            });
        }

        public void ShowWarning(string errorHeader, string errorBody)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, errorHeader, errorBody, "Ok").Show();
            });
        }

        public void PushTimeClockView(TimeClockViewParams viewParams)
        {
            var timeClockView = ViewFactory.GetView<ITimeClockView>(viewParams) as TimeClockFragment;
            // The time clock and clock-in views replace the main placeholder inside this fragment
            // rather than being pushed over it.
            ReplaceFragment(timeClockView, "time_clock");

        }

        public void ShowSyncBtn(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The ?. covers calls that arrive before OnCreateView has created the indicator.
                _syncIndicatorFragment?.ShowSyncBtn(show);
            });
        }

        public void ShowStatusText(string status)
        {
            Activity?.RunOnUiThread(() =>
            {
                _syncIndicatorFragment?.ShowStatusText(status);
            });
        }

        public void ShowStatusimage(SyncStatus syncStatus)
        {
            Activity?.RunOnUiThread(() =>
            {
                _syncIndicatorFragment?.ShowStatusimage(syncStatus);
            });
        }

        public void ShowLoading(string msg = "Loading...")
        {
            Activity?.RunOnUiThread(() =>
            {
                DialogsFactory.GetDialogs().ShowLoading(msg);
            });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                DialogsFactory.GetDialogs().HideLoading();
            });
        }

        #endregion

        #region [ NetworkLocationOff ]

        public void ShowNetworkLocationOffView(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _locationOffContainer.Visibility = (show) ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void PushNetworkLocationOffView(NetworkLocationOffViewParams networkLocationOffViewParams)
        {
            // The tap action is attached only when the location-off text will be shown. Otherwise
            // the params keep whatever action they already held.
            if (networkLocationOffViewParams.ShowLocationOffView)
            {
                networkLocationOffViewParams.TapLocationOffAction = () =>
                {
                    _onLocationOffViewPressed.OnNext(this);
                };
            }

            // Each call replaces the location placeholder with a fresh panel from the factory and
            // adds another back stack entry.
            var locationOffView = ViewFactory.GetView<INetworkLocationOffView>(networkLocationOffViewParams) as NetworkLocationOffFragment;

            ChildFragmentManager.BeginTransaction()
                .AddToBackStack(default(string))
                .Replace(Resource.Id.time_container_location_placeholder, locationOffView, "network_location_off")
                .Commit();
        }

        #endregion

        public void PushClockInView(ClockInViewParams paramz)
        {
            var tmView = ViewFactory.GetView<IClockInView>(paramz) as ClockInFragment;
            ReplaceFragment(tmView, "clock_in");
        }

        public void PushPermissionPrimer(PermissionDetailsParams paramz)
        {
            var viewFragment = ViewFactory.GetView<IPermissionDetailsView>(paramz) as PermissionDetailsIndexFragment;
            NavigationHelper.Push(viewFragment, "permission_details", "");
        }

        public void PushHelpView()
        {
            var tmView = ViewFactory.GetView<IHelpView>() as HelpViewFragment;
            NavigationHelper.Push(tmView, "help_view", "");
        }

        public void ToggleGpsPrimerViews(bool showObtaining, bool showRetry, bool showSuccess)
        {
            Activity?.RunOnUiThread(() =>
            {
                // All three GPS primer states are set together, so the caller picks the exact
                // combination. For example, (false, true, false) shows only the retry view.
                _gpsPrimerFragment?.ShowObtainingGpsView(showObtaining);
                _gpsPrimerFragment?.ShowRetryView(showRetry);
                _gpsPrimerFragment?.ShowSuccessView(showSuccess);
            });
        }

        public void ShowGpsPrimerContainer(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                // This relies on OnViewReady having assigned the container.
                _gpsPrimerContainer.Visibility = (show) ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        #region [ Private Methods ]

        private void ShowLocationSettingsIntent()
        {
            var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            // NewTask is required because the settings activity is started from the application
            // context rather than from an activity.
            intent.SetFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.ApplicationContext.StartActivity(intent);
        }

        private void ReplaceFragment(AndroidX.Fragment.App.Fragment fragment, string tag)
        {
            // CommitAllowingStateLoss lets the swap go through even after the host's state has
            // been saved. The cost is that this transaction is not restored if that saved state is
            // later used.
            ChildFragmentManager.BeginTransaction()
                .AddToBackStack(default(string))
                .Replace(Resource.Id.time_container_view_placeholder, fragment, tag)
                .CommitAllowingStateLoss();
        }

        #endregion
        
    }
}
