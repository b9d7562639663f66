using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.Gms.Location;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Quotes;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace VelraNia.Mobile.Tests
{
    // Runs a class's tests in the order they are written
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    // The Android app on the device as the crew member uses it, against the server stand-in with the sample data:
    // signing in, clocking in on a job and task from the time clock, requesting a day off, a reminder going off; then as the admin editing a
    // timesheet entry, and on the yard's kiosk a foreman clocking in by PIN. The app starts once for the class; the tests
    // run in the order written, and those after the first sign in themselves (as another employee after signing out).
    [Collection("App container")]
    [TestCaseOrderer("VelraNia.Mobile.Tests.DeclarationOrder", "VelraNia.Mobile.Tests")]
    public class AndroidAppTests : IClassFixture<DeviceApp>
    {
        private const int Luis = 2;
        private const int Amy = 3;
        private readonly DeviceApp _app;

        public AndroidAppTests(DeviceApp app)
        {
            _app = app;
        }

        [Fact]
        public void SignInAsksForTheEmailThenOpensTheMainScreenWithItsDrawer()
        {
            _app.Tap("loginPasswordBtn");
            _app.Tap("login_sign_in_btn");
            Assert.Equal(LocalizedStrings.EnterValidEmail, _app.Dialog?.Message);
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));

            _app.Type("login_email", "amy.crew@example.com");
            _app.Type("login_password", "Harbor-crew-3");
            _app.Tap("login_sign_in_btn");
            _app.Wait();

            Assert.IsType<MainActivity>(_app.CurrentActivity);
            Assert.Equal("Timesheets", _app.DrawerItem("opt_timeSheets")?.Title);
        }

        private ClockEvent ClockedIn() => _app.Scope.Resolve<IDataAccess<ClockEvent>>().Get(x => x.EmployeeId == Amy && x.End == null).SingleOrDefault();

        [Fact]
        public void ClockingInOnAJobAndTaskIsStoredAndSyncedToTheServer()
        {
            _app.SignIn();
            _app.Tap("clockin_clockinbutton");
            _app.Row("jobPicker_recyclerView", 1);
            _app.Row("recycler_view", 1);
            _app.WaitUntil(() => ClockedIn()?.IsSynced == true);

            Assert.Equal("On the clock", _app.Text("timeclock_clockin_status_text"));
            Assert.Equal((101, 301), (ClockedIn().JobId, ClockedIn().TaskId));
            var onServer = Assert.Single(JArray.Parse(_app.GetFromServer($"clockevents/get/inprogress?employeeId={Amy}")));
            Assert.Equal((101, 301), ((int)onServer["JobId"], (int)onServer["TaskId"]));
        }

        [Fact]
        public void AFullDayOffRequestedFromTheTimeOffScreenReachesTheServer()
        {
            _app.SignIn();
            _app.Menu("opt_timeoffs");
            _app.Menu("timeoff_request");
            _app.Tap("rbFullDays");
            _app.Tap("btn_action");
            _app.Tap("btn_action");
            _app.Tap("btn_action");

            Assert.IsType<MainActivity>(_app.CurrentActivity);
            var pending = Assert.Single(JArray.Parse(_app.GetFromServer($"timeoff/requests?EmployeeId={Amy}&Type=0")));
            Assert.Equal(8, (double)pending["HoursTotal"]);
        }

        [Fact]
        public void AReminderSetForTheNextMinuteShowsItsNotificationThen()
        {
            _app.SignIn();
            _app.Menu("opt_settings");
            _app.Row("recycler_view", 9);
            _app.Tap("fab");
            _app.Type("reminder_name", "Stretch");
            _app.Tap("ReminderTime");
            var at = System.DateTime.Now.AddMinutes(1);
            _app.Do(() => ((Android.App.TimePickerDialog)_app.Dialog).PickTime(at.Hour, at.Minute));
            _app.Menu("save");
            _app.WaitUntil(() => Android.Runtime.AndroidHost.Notifications.Values.Any(n => n.Title == "Stretch"), 300);

            Assert.Contains(Android.Runtime.AndroidHost.Notifications.Values, n => n.Title == "Stretch");
            _app.Do(Android.Runtime.AndroidHost.PressBack);
            Assert.IsType<MainActivity>(_app.CurrentActivity);
        }

        [Fact]
        public void ANoteEditedOnATimesheetEntryIsSavedOnTheServer()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Find<View>("timesheetItemBtnEdit") != null);
            _app.Tap("timesheetItemBtnEdit");
            _app.WaitUntil(() => _app.Find<View>("timesheets_edit_edit_text_notes") != null);
            _app.Type("timesheets_edit_edit_text_notes", "Picked up lumber");
            _app.Menu("menu_save");

            Assert.IsType<MainActivity>(_app.CurrentActivity);
            Assert.Equal("Picked up lumber", (string)JObject.Parse(_app.GetFromServer("clockevents/get/604/mn2"))["Notes"]);
        }

        [Fact]
        public void AForemanClocksInOnTheKioskByPinOnAJobAndTask()
        {
            _app.SignIn("yard.kiosk@example.com", "Harbor-kiosk-4");
            _app.Menu("opt_kioskClock");
            foreach (var digit in "2468")
                _app.Tap("pin_pad_" + digit);
            _app.Row("jobPicker_recyclerView", 0);
            _app.Row("ktp_tasks", 1);
            _app.WaitUntil(() => _app.GetFromServer($"clockevents/get/inprogress?employeeId={Luis}") != "[]");

            var onServer = Assert.Single(JArray.Parse(_app.GetFromServer($"clockevents/get/inprogress?employeeId={Luis}")));
            Assert.Equal((5, 101, 301), ((int)onServer["EventType"], (int)onServer["JobId"], (int)onServer["TaskId"]));
        }

        [Fact]
        public void ALocationFixListsTheNearbyJobsFirstInTheJobPicker()
        {
            _app.SignIn();
            _app.Do(() => FusedLocationProviderClient.Publish(new Android.Locations.Location("fused") { Latitude = 45.5232, Longitude = -122.6766, Accuracy = 10 }));
            _app.Tap("clockin_clockinbutton");
            _app.WaitUntil(() => _app.Find<View>("jobPicker_recyclerView") != null);

            Assert.Equal(("Nearby jobs", "Alder Street duplex"), (_app.Text("headerTextView"), _app.Text("job_name_tv")));
            _app.Row("jobPicker_recyclerView", 1);
            _app.Row("recycler_view", 1);
        }

        [Fact]
        public void APhotoTakenAndAFileChosenForTheRunningClockEventReachTheServersBlobStore()
        {
            _app.SignIn();
            var photo = Path.Combine(Path.GetTempPath(), "site.jpg");
            File.WriteAllBytes(photo, Convert.FromHexString("FFD8FFE000104A46494600010100000100010000FFDB004300" + string.Concat(Enumerable.Repeat("01", 64))
                + "FFC0000B080001000101011100FFC400140001" + new string('0', 32) + "FFC400141001" + new string('0', 32) + "FFDA0008010100003F003FFFD9"));
            var report = Path.Combine(Path.GetTempPath(), "report.pdf");
            File.WriteAllText(report, "%PDF-1.4\n%%EOF\n");
            foreach (var (file, option) in new[] { (photo, "attachment_index_take_picture"), (report, "attachment_index_add_files") })
            {
                _app.Tap("timeclock_add_attachment_button");
                AndroidHost.NextPickedFile = file;
                _app.Tap(option);
            }
            JToken Attachments() => JArray.Parse(_app.GetFromServer($"clockevents/get/inprogress?employeeId={Amy}")).Single()["Attachments"];
            _app.WaitUntil(() => Attachments().Count() == 2);

            using var client = new HttpClient();
            var blobs = Attachments().Select(a => client.GetByteArrayAsync((string)a["BlobUrl"]).Result).ToList();
            Assert.Contains(blobs, b => b.SequenceEqual(File.ReadAllBytes(photo)));
            Assert.Contains(blobs, b => b.SequenceEqual(File.ReadAllBytes(report)));
        }

        [Fact]
        public void LeavingTheGeofenceOfTheJobOnTheClockShowsLeftJob()
        {
            _app.SignIn();
            _app.Do(() => GeofencingClient.Trigger("job_101", Android.Gms.Location.Geofence.GeofenceTransitionExit));
            _app.WaitUntil(() => AndroidHost.Notifications.Values.Any(n => n.Title == "Left job"));

            Assert.Contains(AndroidHost.Notifications.Values, n => n.Title == "Left job");
        }

        [Fact]
        public void TheClockedInNotificationsTakeBreakActionStartsABreak()
        {
            _app.SignIn();
            _app.Do(() => AndroidHost.Notifications.Values.SelectMany(n => n.Actions).Single(a => a.Title == "Take break").Intent.Send());
            _app.WaitUntil(() => _app.Find<TextView>("timeclock_clockin_status_text")?.Text == "On break");

            Assert.Equal("On break", _app.Text("timeclock_clockin_status_text"));
            Assert.Contains(AndroidHost.Notifications.Values, n => n.Actions.Any(a => a.Title == "End break"));
        }

        [Fact]
        public void TheListSortingChosenInTheSettingsIsShownAndSortsTheJobs()
        {
            _app.SignIn();
            _app.Menu("opt_settings");
            _app.Row("recycler_view", 7);
            _app.Do(() => _app.Dialog.PerformItemClick(1));
            var shown = _app.Find<RecyclerView>("recycler_view").Descendants().OfType<TextView>().Select(v => v.Text).ToList();
            var firstJob = _app.Scope.Resolve<IJobService>().GetSortedJobsForEmployee(Amy).Result.SortedJobs.First().Name;
            _app.Row("recycler_view", 7);
            _app.Do(() => _app.Dialog.PerformItemClick(0));

            Assert.Equal("Name descending", shown[shown.IndexOf("List sorting and recent items") + 1]);
            Assert.Equal("Shop and yard", firstJob);
        }

        [Fact]
        public void AQuotesSendScreenStartsWithTheSubjectAndMessageOfTheQuoteSettings()
        {
            _app.SignIn();
            var quote = _app.Scope.Resolve<IDataAccess<Quote>>().Get().First();
            _app.Do(() => NavigationHelper.Push(_app.Scope.Resolve<IViewFactory>().GetView<IQuoteSendView>(new QuoteSendParam(quote)) as AndroidX.Fragment.App.Fragment, "QuoteSend", "Send quote"));

            Assert.Equal(("Your quote from Harbor Lane Builders", "Please find your quote attached."), (_app.Text("textViewEmailSubject"), _app.Text("editTextEmailBody")));
            _app.Do(() => NavigationHelper.Pop());
        }

        [Fact]
        public void AWeeklyReminderWhoseTimeHasPassedTodayWaitsForNextWeek()
        {
            _app.SignIn();
            _app.Menu("opt_settings");
            _app.Row("recycler_view", 9);
            _app.Tap("fab");
            _app.Type("reminder_name", "Weekly check");
            _app.Tap("RepeatType");
            _app.Do(() => _app.Dialog.PerformItemClick(2));
            var at = DateTime.Now.AddMinutes(-5);
            _app.Tap("RepeatOnDays");
            _app.Do(() => _app.Dialog.PerformItemClick((int)at.DayOfWeek));
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            _app.Tap("ReminderTime");
            _app.Do(() => ((Android.App.TimePickerDialog)_app.Dialog).PickTime(at.Hour, at.Minute));
            _app.Menu("save");
            _app.Wait();

            Assert.DoesNotContain(AndroidHost.Notifications.Values, n => n.Title == "Weekly check");
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void ASurveyCannotBeCompletedWithoutItsRequiredAnswer()
        {
            _app.SignIn();
            _app.Menu("opt_timeclock");
            _app.Tap("timeclock_clockout_button");
            _app.Tap("timeclock_expand_clock_button");
            _app.Tap("surveyFirstTimeContinueButton");
            _app.Tap("attestationQuestionAdvance");

            Assert.Equal("2 of 2", _app.Text("surveyCurrentViewPositionTextView"));
            Assert.Null(_app.Find<View>("surveyCompleteButton"));
            _app.Tap("surveyBackToPriorView");
            _app.Tap("choiceItem");
            _app.Tap("surveyCompleteButton");
            _app.WaitUntil(() => _app.Find<View>("clockin_clockinbutton") != null);
        }

        [Fact]
        public void LeavingTheTaskPickerThroughTheDrawerShowsTheTimeClockAgain()
        {
            _app.SignIn();
            _app.Tap("clockin_clockinbutton");
            _app.Row("jobPicker_recyclerView", 1);
            _app.WaitUntil(() => _app.Find<View>("taskName") != null);
            _app.Menu("opt_timeSheets");
            _app.Menu("opt_timeclock");

            Assert.NotNull(_app.Find<View>("clockin_clockinbutton"));
        }

        [Fact]
        public void TheClockCardShowsTheTaskSwitchedTo()
        {
            _app.SignIn();
            _app.Tap("clockin_clockinbutton");
            _app.Row("jobPicker_recyclerView", 1);
            _app.Row("recycler_view", 1);
            _app.WaitUntil(() => _app.Find<View>("timeclock_switch_button") != null);
            var first = ClockedIn().LocalId;
            _app.Tap("timeclock_switch_button");
            _app.Row("jobPicker_recyclerView", 1);
            _app.Row("recycler_view", 4);
            _app.WaitUntil(() => ClockedIn()?.LocalId != first && _app.Find<TextView>("timeclock_clockin_task_text")?.Text == ClockedIn().TaskName);

            Assert.Equal(("Alder Street duplex", ClockedIn().TaskName), (_app.Text("jobcell_job_name"), _app.Text("timeclock_clockin_task_text")));
            Assert.NotEqual("Framing", ClockedIn().TaskName);
        }
    }
}
