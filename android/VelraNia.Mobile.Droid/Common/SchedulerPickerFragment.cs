using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Tabs;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// The schedule's employee or job picker: a tab for each picking type, and below it the employee or job picker
    /// of the selected tab.
    /// </summary>
    public class SchedulerPickerFragment : DrivenFragment, ISchedulerPickerView, TabLayout.IOnTabSelectedListener
    {
        [Inject] private IViewFactory _viewFactory { get; set; }

        /// <summary>
        /// This emits only tab choices made by the user, never ones made by code.
        /// </summary>
        private readonly Subject<SchedulerTab> _pickerTypeSelection = new Subject<SchedulerTab>();

        private TabLayout _tabs;
        /// <summary>
        /// This stays empty until OnPickingTypesSet. A tab's position indexes this array, so it
        /// must keep the order the tabs were added in.
        /// </summary>
        private SchedulerTab[] _pickerTabs = new SchedulerTab[0];
        /// <summary>
        /// This is set while code changes the tabs. AddTab on an empty TabLayout selects the first
        /// tab, and Select fires OnTabSelected, and neither should be reported as a user pick.
        /// </summary>
        private bool _selectingTab;

        public IObservable<SchedulerTab> PickerTypeSelection => _pickerTypeSelection;

        /// <summary>
        /// This never emits, so this view supplies no search text.
        /// </summary>
        public IObservable<string> SearchText => Observable.Never<string>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Properties are injected before base.OnCreate, so they are already set when
            // DrivenFragment's own creation runs.
            this.InjectProperties();
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_scheduler_picker, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _tabs = view.FindViewById<TabLayout>(Resource.Id.scheduler_picker_tabs);
            _tabs.AddOnTabSelectedListener(this);
        }

        public void OnPickingTypesSet(SchedulerTab[] tabs)
        {
            _pickerTabs = tabs;

            _selectingTab = true;
            _tabs.RemoveAllTabs();
            foreach (var tab in tabs)
            {
                _tabs.AddTab(_tabs.NewTab().SetText(tab.Title));
            }
            _selectingTab = false;
        }

        public void OnPickerTypeSelected(SchedulerTab tab)
        {
            _selectingTab = true;
            // FindIndex gives -1 when no tab has that ordinal. GetTabAt then returns null and
            // nothing is selected.
            _tabs.GetTabAt(Array.FindIndex(_pickerTabs, a => a.Ordinal == tab.Ordinal))?.Select();
            _selectingTab = false;
        }

        public void PushEmployeePickerView(EmployeePickerParams paramz, SchedulerTab tab)
        {
            ShowPicker(_viewFactory.GetPickerView<IEmployeePickerView, EmployeePickerItem>(paramz) as Fragment, tab);
        }

        public void PushJobPickerView(JobPickerParams paramz, SchedulerTab tab)
        {
            ShowPicker(_viewFactory.GetPickerView<IJobPickerView, JobPickerItem>(paramz) as Fragment, tab);
        }

        public void ClosePicker()
        {
            // Activity is null once the fragment is detached.
            Activity?.Finish();
        }

        public override void OnError(string message)
        {
            // OnError may arrive off the UI thread, and the toast has to be shown on it.
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        private void ShowPicker(Fragment picker, SchedulerTab tab)
        {
            // Replace swaps out the previous tab's picker. The tab title is used as the fragment
            // tag.
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.scheduler_picker_container, picker, tab.Title)
                .Commit();
        }

        void TabLayout.IOnTabSelectedListener.OnTabSelected(TabLayout.Tab tab)
        {
            if (!_selectingTab)
            {
                _pickerTypeSelection.OnNext(_pickerTabs[tab.Position]);
            }
        }

        void TabLayout.IOnTabSelectedListener.OnTabReselected(TabLayout.Tab tab)
        {
        }

        void TabLayout.IOnTabSelectedListener.OnTabUnselected(TabLayout.Tab tab)
        {
        }
    }
}
