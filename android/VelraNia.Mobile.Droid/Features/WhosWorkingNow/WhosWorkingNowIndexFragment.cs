using System;
using System.Linq;
using System.Reactive.Linq;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.WhosWorkingNow
{
    public class WhosWorkingNowIndexFragment : Fragment
    {
        [Inject] private ITimeClock _timeClock { get; set; }
        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IViewFactory _viewFactory { get; set; }

        private WhosWorkingNowRecylerViewAdapter _adapter;
        private IDisposable _contextSubscription;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Android creates fragments itself, so the services are injected here rather than in a
            // constructor. OnViewCreated relies on them being set.
            this.InjectProperties();

            return inflater.Inflate(Resource.Layout.fragment_whos_working_now, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _adapter = new WhosWorkingNowRecylerViewAdapter(_reportingService);
            _adapter.ViewDetailsRequested += OnViewDetailsRequested;

            var list = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.SetAdapter(_adapter);

            _reportingService.Event(ReportingEvents.WhosWorkingNowViewed);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The subscription exists only while the fragment is resumed, so a hidden list is not
            // rebuilt. Events may arrive off the UI thread, and Activity is null once the fragment
            // is detached.
            _contextSubscription = _timeClock.ContextEvent.Subscribe(e => Activity?.RunOnUiThread(SetData));
            // Fills the list right away instead of waiting for the next context event.
            SetData();
        }

        public override void OnPause()
        {
            _contextSubscription?.Dispose();
            _contextSubscription = null;

            base.OnPause();
        }

        /// <summary>
        /// This is async void, so nothing awaits it and every failure has to be caught and reported
        /// here.
        /// </summary>
        private async void OnViewDetailsRequested(object sender, WhosWorkingNowEmployeeModel employee)
        {
            try
            {
                var details = _viewFactory.GetView<IMentionDetailsView>(new MentionDetailsParam { Employee = await _employeeService.GetEmployeeAsync(employee.EmployeeId) }) as CommentIndexMentionDetailsFragment;
                details.Show(ChildFragmentManager, "Employee Details");
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// This is async void, called both directly and from the context subscription, so errors
        /// are caught here rather than surfacing.
        /// </summary>
        private async void SetData()
        {
            try
            {
                // With no signed-in user, the format falls back to enum value 0.
                var format = (CSDateTimeFormat)(_employeeService.User?.DateTimeFormat ?? 0);
                var employees = _timeClock.CurrentContext.CurrentState
                    .OfType<ClockEventEmployeeState>()
                    .Select(s => new WhosWorkingNowEmployeeModel(s, format))
                    .ToList();

                await _adapter.SetEmployees(employees);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }
    }
}
