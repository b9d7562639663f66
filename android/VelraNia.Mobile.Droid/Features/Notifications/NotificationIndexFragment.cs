/*
 * Shows a list of notifications in a RecyclerView, with an empty-state message, a loading bar,
 * swipe-to-refresh and navigation to job or customer details. OnCreateView fills the injected
 * properties and OnViewReady binds the widgets, so both must run before any of the display
 * methods. Row taps from the adapter and swipe-refresh gestures are exposed as observables for
 * subscribers. Methods that touch widgets post their work through Activity.RunOnUiThread and do
 * nothing when the fragment has no activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Notification;
using VelraNia.Mobile.UI.Notification.Model;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.Droid.Customer;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;

namespace VelraNia.Mobile.Droid.Features.Notifications
{
    public class NotificationIndexFragment : DrivenFragment, INotificationView, SwipeRefreshLayout.IOnRefreshListener
    {
        private NotificationRecyclerAdapter _recyclerAdapter;
        private RecyclerView _recyclerView;
        private TextView _headerView;
        private TextView _bodyTextView;
        private ProgressBar _progressBar;
        private SwipeRefreshLayout _refreshLayout;
        /// <summary>
        /// Handed to the adapter in OnViewReady, so whatever the adapter pushes into it is what
        /// OnNotificationTapped subscribers receive.
        /// </summary>
        private readonly Subject<NotificationDataItem> _notificationDataItemSubject = new Subject<NotificationDataItem>();
        /// <summary>
        /// Carries no data; each swipe refresh emits the fragment itself as a bare signal.
        /// </summary>
        private readonly Subject<object> _dataRefreshed = new Subject<object>();

        public IObservable<NotificationDataItem> OnNotificationTapped => _notificationDataItemSubject;


        [Inject]
        private IViewFactory ViewFactory { get; set; }

        public IObservable<object> DataRefreshed => _dataRefreshed;

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => Dialogs.SimpleAlert(Context, "Error", message, "Ok").Show());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Fills [Inject] properties such as ViewFactory, which PushJobDetailsView and
            // PushCustomerView depend on.
            ServiceInjector.InjectProperties(this);

            // attachToRoot is false because the fragment framework attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.fragment_notification_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.notification_progress_bar);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.notification_index_recycleview);
            _headerView = view.FindViewById<TextView>(Resource.Id.notification_empty_header_text_view);
            _bodyTextView = view.FindViewById<TextView>(Resource.Id.notification_empty_body_text_view);

            _recyclerAdapter = new NotificationRecyclerAdapter(_notificationDataItemSubject);
            _recyclerView.SetAdapter(_recyclerAdapter);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.notification_index_swipe_container);
            // Registers this fragment so that SwipeRefreshLayout calls OnRefresh on a pull
            // gesture.
            _refreshLayout.SetOnRefreshListener(this);
        }

        public void PopulateNotificationData(IReadOnlyList<NotificationDataItem> notificationDataItems)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The lambda captures this counter, so keys follow list order, e.g. three items
                // become keys 0, 1 and 2.
                var i = 0;
                _recyclerAdapter.Notifications =
                    notificationDataItems.ToDictionary(_ => i++);
                // Runs before the empty check so that an empty list also clears any rows already
                // shown.
                _recyclerAdapter.NotifyDataSetChanged();

                // With no items the list is hidden and the two empty-state texts are shown;
                // otherwise the reverse.
                if (notificationDataItems.Count == 0)
                {
                    _recyclerView.Visibility = ViewStates.Gone;
                    _headerView.Visibility = ViewStates.Visible;
                    _bodyTextView.Visibility = ViewStates.Visible;
                    return;
                }

                _recyclerView.Visibility = ViewStates.Visible;
                _headerView.Visibility = ViewStates.Gone;
                _bodyTextView.Visibility = ViewStates.Gone;
            });
        }

        public void PushJobDetailsView(JobDetailsViewParams paramz)
        {
            // The as cast yields null if the factory returns a view that is not a
            // JobDetailsIndexFragment, and that null is passed on to Push.
            var view = ViewFactory.GetView<IJobDetailsIndexView>(paramz) as JobDetailsIndexFragment;
            NavigationHelper.Push(view , "job_details", "");
        }

        public void PushCommentView()
        {
        }

        /// <summary>
        /// Does nothing when the host activity is not a MainActivity.
        /// </summary>
        public void UpdateNotificationFlag(bool flag) => (Activity as MainActivity)?.SetNotificationState(flag);

        public void NavigateToView(IView view, string tag, string title) => NavigationHelper.Push(view as DrivenFragment, tag, title);

        public void ShowLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);
        }

        public void ShowWarning(string title, string message)
        {
            Activity?.RunOnUiThread(() => Dialogs.SimpleAlert(Context, title, message, "Ok").Show());
        }

        public void StopRefreshing()
        {
            // Clears the spinner the swipe gesture started; until this is called the refresh
            // indicator stays visible.
            Activity?.RunOnUiThread(() => _refreshLayout.Refreshing = false);
        }
        public void OnRefresh()
        {
            // Only signals subscribers; the spinner keeps showing until StopRefreshing runs.
            _dataRefreshed.OnNext(this);
        }

        public void PushCustomerView(CustomerDetailsViewParam paramz)
        {
            // Same pattern as PushJobDetailsView: a failed as cast sends null to Push.
            var view = ViewFactory.GetView<ICustomerDetails>(paramz) as CustomerDetailsFragment;
            NavigationHelper.Push(view, "customer_details", "");
        }
    }
}
