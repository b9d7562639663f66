using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;

namespace VelraNia.Mobile.Droid.Features.JobAndCustomerSearch
{
    /// <summary>
    /// Hosts three tabs (All, Jobs, Customers) over one content slot. The presenter chooses which
    /// child view to push, and this fragment keeps the selected tab in step with it.
    /// </summary>
    public class JobCustomerContainerFragment : DrivenFragment, IJobCustomerContainerView
    {
        #region Private Constant Fields

        /// <summary>
        /// Tab positions. AddTab inserts at these indices and ShowChildView looks tabs up by them,
        /// so they must stay 0, 1, 2 in this order.
        /// </summary>
        private const int AllTabIndex = 0;
        private const int JobsTabIndex = 1;
        private const int CustomersTabIndex = 2;

        #endregion

        #region Private Fields

        [Inject] private IViewFactory _viewFactory { get; set; }

        private readonly Subject<int> _tabTapped = new Subject<int>();

        private TabLayout _tabs;
        private ProgressBar _progressBar;
        /// <summary>
        /// True only while ShowChildView selects a tab from code. Without it, a programmatic
        /// selection would be reported as a tap and the presenter would be asked to push the same
        /// view again.
        /// </summary>
        private bool _selectingTab;

        #endregion

        #region Public Properties

        public IObservable<int> TabTapped => _tabTapped;

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection has to happen before any Push method runs, because each one uses
            // _viewFactory.
            VelraNia
                .Mobile
                .Services
                .ServiceInjector
                .InjectProperties(this);

            return inflater.Inflate(Resource.Layout.fragment_job_customer_container, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.job_customer_container_progress);
            _tabs = view.FindViewById<TabLayout>(Resource.Id.job_customer_container_tabs);
            // Tabs are added unselected, so building the view raises no TabTapped. The first
            // selection comes from a Push call.
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.All), AllTabIndex, false);
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.Jobs), JobsTabIndex, false);
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.Customers), CustomersTabIndex, false);
            _tabs.AddOnTabSelectedListener(new OnTabSelectedListener(tab =>
            {
                if (!_selectingTab)
                    _tabTapped.OnNext(tab.Position);
            }));
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        #endregion

        #region IJobCustomerContainerView

        public void PushJobCustomerSearchView(JobCustomerSearchViewParam paramz)
        {
            var view = _viewFactory.GetPickerView<IJobCustomerSearchView, JobCustomerSearchItem>(paramz) as Fragment;
            ShowChildView(AllTabIndex, view);
        }

        public void PushJobSearchView(JobSearchViewParams paramz)
        {
            var view = _viewFactory.GetPickerView<IJobSearchIndexView, JobPickerItem>(paramz) as Fragment;
            ShowChildView(JobsTabIndex, view);
        }

        public void PushCustomerSearchView(CustomerPickerParam paramz)
        {
            var view = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(paramz) as Fragment;
            ShowChildView(CustomersTabIndex, view);
        }

        public void ShowLoading()
        {
            Activity?.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Visible; });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Gone; });
        }

        #endregion

        #region Private Methods

        private void ShowChildView(int tabIndex, Fragment view)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Setting the flag, selecting and resetting all run synchronously on the UI
                // thread. The listener therefore sees the flag set only during this Select call.
                _selectingTab = true;
                _tabs.GetTabAt(tabIndex)?.Select();
                _selectingTab = false;

                // The content is swapped after the tab has moved. An index with no tab still
                // replaces the content, because GetTabAt returns null and the select is skipped.
                ChildFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.job_customer_container_content, view)
                    .Commit();
            });
        }

        #endregion
    }
}
