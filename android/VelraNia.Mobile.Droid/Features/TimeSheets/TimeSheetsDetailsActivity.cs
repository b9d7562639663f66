using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using Newtonsoft.Json;
using ClockEventModel = VelraNia.Mobile.UI.Models.ClockEventModel;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    ///     One time segment of a timesheet: its job and task, times, notes, breaks, open exceptions and attachments.
    /// </summary>
    [Activity(
        Theme = "@style/VelraNiaTheme",
        ScreenOrientation = ScreenOrientation.Portrait,
        Label = "TimeSheetsDetailsActivity")]
    public class TimeSheetsDetailsActivity : AppCompatActivity
    {
        /// <summary>
        /// Extra keys shared by Create and OnCreate.
        /// </summary>
        private const string ClockEventKey = "ClockEvent";
        private const string HideClientNamesKey = "HideClientNames";

        /// <summary>
        /// Three day patterns for one format. CSDateTimeLocale chooses among them using the user's
        /// date-time format setting.
        /// </summary>
        private readonly IDateTimeFormat _dayFormat = CSDateTimeLocale.CreateFormat(
            "ddd MMM d, yyyy", "ddd d MMM, yyyy", "ddd yyyy MMM d");

        [Inject] private IEmployeeService _employeeService { get; set; }

        /// <summary>
        /// The clock event travels as a JSON string extra and is read back in OnCreate. Only those
        /// two extras are put into the intent.
        /// </summary>
        public static Intent Create(Context packageContext, ClockEventModel clockEvent, bool hideClientNames,
            TimesheetsAccessControl timesheetsAccessControl)
        {
            var intent = new Intent(packageContext, typeof(TimeSheetsDetailsActivity));
            intent.PutExtra(ClockEventKey, JsonConvert.SerializeObject(clockEvent));
            intent.PutExtra(HideClientNamesKey, hideClientNames);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before FormatTime below, which reads _employeeService.User.
            ServiceInjector.InjectProperties(this);

            var clockEvent = JsonConvert.DeserializeObject<ClockEventModel>(Intent.GetStringExtra(ClockEventKey));
            // A missing extra shows client names.
            var hideClientNames = Intent.GetBooleanExtra(HideClientNamesKey, false);

            SetContentView(Resource.Layout.activity_timesheets_details);
            var toolbar = FindViewById<Toolbar>(Resource.Id.timesheets_details_toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            toolbar.Title = LocalizedStrings.Details;

            var job = FindViewById<TextView>(Resource.Id.timesheets_details_text_job);
            job.Text = $"{LocalizedStrings.Job}: {clockEvent.JobName}";
            // Hiding client names removes only the job line. The task line stays.
            job.Visibility = hideClientNames ? ViewStates.Gone : ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.timesheets_details_text_task).Text = $"{LocalizedStrings.Task}: {clockEvent.TaskName}";
            FindViewById<TextView>(Resource.Id.timesheets_details_text_start).Text = $"{LocalizedStrings.Start}: {FormatTime(clockEvent.Start)}";
            FindViewById<TextView>(Resource.Id.timesheets_details_text_end).Text = $"{LocalizedStrings.End}: {FormatTime(clockEvent.End)}";
            // Billable minutes shown as hours and minutes, e.g. 90 becomes a span of 1 h 30 min.
            FindViewById<TextView>(Resource.Id.timesheets_details_text_duration).Text =
                TimeSpan.FromMinutes(clockEvent.MinutesBillable).GetHourMinuteString();
            FindViewById<TextView>(Resource.Id.timesheets_details_text_notes).Text = $"{LocalizedStrings.Notes}: {clockEvent.Notes}";

            var breaks = FindViewById<RecyclerView>(Resource.Id.timesheets_details_recycler_view_breaks);
            breaks.SetLayoutManager(new LinearLayoutManager(this));
            // false makes the break rows read-only: the time buttons are disabled and Delete is
            // hidden.
            breaks.SetAdapter(new TimeSheetsEditBreakListAdapter(clockEvent.Breaks, false));

            var exceptions = FindViewById<RecyclerView>(Resource.Id.timesheets_details_recycler_view_exceptions);
            exceptions.SetLayoutManager(new LinearLayoutManager(this));
            // Only exceptions without a resolved date are listed. A null Exceptions passes null,
            // which the adapter treats as empty.
            exceptions.SetAdapter(new TimeSheetsEditExceptionsAdapter(clockEvent.Exceptions?.Where(a => !a.DateResolved.HasValue)));

            var attachments = FindViewById<RecyclerView>(Resource.Id.timesheets_details_recycler_view_attachments);
            attachments.SetLayoutManager(new LinearLayoutManager(this));
            // Read-only, so rows get no delete handler.
            attachments.SetAdapter(new TimeSheetsEditAttachmentListAdapter(false) { Attachments = clockEvent.Attachments });
        }

        public override bool OnSupportNavigateUp()
        {
            // Up just closes this activity, returning to whatever started it.
            Finish();
            return true;
        }

        /// <summary>
        /// Uses the offset's own clock time (DateTimeOffset.DateTime) without converting to device
        /// local time. 08:00+02:00 shows as 08:00 on any device.
        /// </summary>
        private string FormatTime(DateTimeOffset time)
        {
            var day = new CSDateTimeLocale(time.DateTime, _employeeService.User.DateTimeFormat).FormattedAs(_dayFormat);
            return day + " " + time.DateTime.GetShortTimeString();
        }
    }
}
