using System;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager2.Adapter;
using AndroidX.ViewPager2.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Timesheets;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    /// Hosts a pager of week pages for the signed-in employee. Each page is a child fragment built
    /// by the adapter below.
    /// </summary>
    public class TimeSheetsIndexFragment : Fragment
    {
        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }

        private ViewPager2 _pager;
        private bool _paused;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection runs before the view exists because OnViewCreated reads the injected
            // services straight away.
            this.InjectProperties();

            return inflater.Inflate(Resource.Layout.fragment_timesheets_index, container, false);
        }

        /// <summary>
        /// This is async void, so an exception escaping the await would reach no caller. The whole
        /// body after FindViewById sits in the try and reports failures instead.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _pager = view.FindViewById<ViewPager2>(Resource.Id.timeSheetsViewPager);

            try
            {
                var employeeId = _employeeService.User.EmployeeId;
                var canEdit = await _employeeService.IsPermitted(Permission.Edit, employeeId);

                var accessControl = TimesheetsAccessControl.None;
                if (canEdit)
                {
                    accessControl |= TimesheetsAccessControl.Edit;
                }

                // A null Permissions object counts as no right to edit own notes.
                if (_employeeService.User.Permissions?.EditOwnTimeNotes ?? false)
                {
                    accessControl |= TimesheetsAccessControl.EditNotes;
                }

                // The edit flag given to the pages is true when any access bit is set, not only
                // when the Edit permission check passed.
                var adapter = new TimeSheetsIndexViewPagerAdapter(this, employeeId, accessControl != TimesheetsAccessControl.None, accessControl);
                _pager.Adapter = adapter;
                // Opens on the last page, which is the current week (offset 0).
                _pager.SetCurrentItem(adapter.ItemCount - 1, false);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // Lets OnResume tell a return to this screen apart from the first resume after
            // creation.
            _paused = true;
        }

        public override void OnResume()
        {
            base.OnResume();

            // back from the editor (or another screen): the week pages load their time again, as pulling to refresh does
            if (_paused)
            {
                _paused = false;
                // FragmentStateAdapter adds its pages as children of this fragment, so only pages
                // that already exist are refreshed. Pages created later load on their own.
                foreach (var page in ChildFragmentManager.Fragments.OfType<SwipeRefreshLayout.IOnRefreshListener>())
                {
                    page.OnRefresh();
                }
            }
        }

        private class TimeSheetsIndexViewPagerAdapter : FragmentStateAdapter
        {
            /// <summary>
            /// The pages cover week offsets -52 through 0: the current week and the 52 before it.
            /// </summary>
            private const int WeekCount = 53;

            private readonly int _employeeId;
            private readonly bool _canEdit;
            private readonly TimesheetsAccessControl _accessControl;

            public override int ItemCount => WeekCount;

            public TimeSheetsIndexViewPagerAdapter(Fragment fragment, int employeeId, bool canEdit, TimesheetsAccessControl accessControl) : base(fragment)
            {
                _employeeId = employeeId;
                _canEdit = canEdit;
                _accessControl = accessControl;
            }

            public override Fragment CreateFragment(int index)
            {
                var bundle = new Bundle();
                // Index to week offset: index 0 gives -52, index 52 gives 0.
                bundle.PutInt(TimeSheetsIndexPageFragment.CompanyWeekIndexKey, index - (WeekCount - 1));
                bundle.PutInt(TimeSheetsIndexPageFragment.EmployeeIdKey, _employeeId);
                bundle.PutBoolean(TimeSheetsIndexPageFragment.CanEditEmployeeKey, _canEdit);
                // Forward is off on the last (current) week, and back is off on the first.
                bundle.PutBoolean(TimeSheetsIndexPageFragment.CanMoveForwardKey, index + 1 < WeekCount);
                bundle.PutBoolean(TimeSheetsIndexPageFragment.CanMoveBackKey, index > 0);
                bundle.PutInt(TimeSheetsIndexPageFragment.TimesheetAccessControlKey, (int)_accessControl);

                return new TimeSheetsIndexPageFragment
                {
                    Arguments = bundle
                };
            }
        }
    }
}
