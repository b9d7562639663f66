using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Newtonsoft.Json;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Picks the employee or the job whose schedule is shown; the result carries the picked item.
    /// </summary>
    [Activity(Label = "SchedulerPickerActivity", Theme = "@style/VelraNiaTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SchedulerPickerActivity : AppCompatActivity
    {
        /// <summary>
        /// The result extra under this key holds the picked SchedulerPickerItem as JSON.
        /// </summary>
        public const string PickerItemKey = "picker_item";

        [Inject]
        private IPickerHelper _pickerHelper { get; set; }

        [Inject]
        private ISynchronizer _synchronizer { get; set; }

        [Inject]
        private IViewFactory _viewFactory { get; set; }

        public static Intent CreateIntent(Context ctx)
        {
            return new Intent(ctx, typeof(SchedulerPickerActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Injection must run before _viewFactory is used below. The option lambdas read the
            // injected services only when they are called.
            ServiceInjector.InjectProperties(this);

            SetContentView(Resource.Layout.activity_scheduler_picker);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.Title = LocalizedStrings.Schedule;

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Navigating up returns Canceled with no data.
            toolbar.NavigationClick += (s, e) =>
            {
                SetResult(Result.Canceled);
                Finish();
            };

            // The tab ordinals 0 and 1 are what SchedulerPickerFragment matches tabs by. Employee
            // items carry an empty string where job items carry the job number.
            var options = new SchedulerPickerOptions
            {
                TabList = new List<SchedulerTab>
                {
                    new SchedulerTab(0, LocalizedStrings.Employees, LocalizedStrings.SearchEmployees, SchedulerPickerType.Employee),
                    new SchedulerTab(1, LocalizedStrings.Jobs, LocalizedStrings.SearchJobs, SchedulerPickerType.Job)
                },
                EmployeeParams = new EmployeePickerParams(
                    () => _pickerHelper.GetEmployees(true),
                    item => Picked(new SchedulerPickerItem(item.Employee.EmployeeId, SchedulerPickerType.Employee,
                        item.Employee.Color, item.Employee.FullName, string.Empty)),
                    null,
                    () => _synchronizer.SyncEmployees()),
                JobParams = new JobPickerParams(
                    () => _pickerHelper.GetJobItems(false, PickerType.JobPicker),
                    item => Picked(new SchedulerPickerItem(item.Job.JobId, SchedulerPickerType.Job,
                        item.Job.Color, item.Job.Name, item.Job.JobNumber)),
                    null,
                    () => _synchronizer.SyncJobs())
            };

            // The factory builds the picker view from these options, and the fragment is shown in
            // the activity's container.
            var picker = _viewFactory.GetView<ISchedulerPickerView>(options) as SchedulerPickerFragment;

            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.scheduler_picker_fragment, picker, "scheduler_picker")
                .Commit();
        }

        /// <summary>
        /// Any pick, employee or job, ends the activity with Result.Ok and the item as JSON.
        /// </summary>
        private void Picked(SchedulerPickerItem item)
        {
            var data = new Intent();
            data.PutExtra(PickerItemKey, JsonConvert.SerializeObject(item));

            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
