using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Tabs;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.JobAndCustomerSearch
{
    public class JobCustomerContainerFragment : DrivenFragment, IJobCustomerContainerView
    {
        private const int AllTabIndex = 0;
        private const int JobsTabIndex = 1;
        private const int CustomersTabIndex = 2;

        private readonly Subject<int> _tabTappedSub = new Subject<int>();

        private TabLayout _tabs;
        private ProgressBar _progressBar;
        private bool _selectingTab;

        public IObservable<int> TabTapped => _tabTappedSub;

        [Inject] private IViewFactory _viewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_job_customer_container, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);

            _tabs = view.FindViewById<TabLayout>(Resource.Id.job_customer_tabs);
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.All));
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.Jobs));
            _tabs.AddTab(_tabs.NewTab().SetText(LocalizedStrings.Customers));
            _tabs.AddOnTabSelectedListener(new OnTabSelectedListener(tab =>
            {
                if (!_selectingTab)
                    _tabTappedSub.OnNext(tab.Position);
            }));
        }

        public void PushJobCustomerSearchView(JobCustomerSearchViewParam paramz)
        {
            var view = _viewFactory.GetPickerView<IJobCustomerSearchView, JobCustomerSearchItem>(paramz) as Fragment;
            ShowChildView(view, AllTabIndex);
        }

        public void PushJobSearchView(JobSearchViewParams paramz)
        {
            var view = _viewFactory.GetPickerView<IJobSearchIndexView, JobPickerItem>(paramz) as Fragment;
            ShowChildView(view, JobsTabIndex);
        }

        public void PushCustomerSearchView(CustomerPickerParam paramz)
        {
            var view = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(paramz) as Fragment;
            ShowChildView(view, CustomersTabIndex);
        }

        private void ShowChildView(Fragment view, int tabIndex)
        {
            Activity?.RunOnUiThread(() =>
            {
                _selectingTab = true;
                _tabs.GetTabAt(tabIndex)?.Select();
                _selectingTab = false;

                ChildFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.job_customer_container, view)
                    .Commit();
            });
        }

        public void ShowLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }
    }
}
