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
using Google.Android.Material.Tabs;
using Autofac;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Droid.Features.Login;
using VelraNia.Mobile.Droid.Features.Kiosk;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services.Jobs;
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
    // timesheet entry, and on the yard's kiosk a foreman clocking in by PIN with a note; later the kiosk help listing the
    // employees, as the foreman a crew break, who's working now and a crew clock-out, and as the admin a quote's status.
    // The app starts once for the class; the tests
    // run in the order written, and those after the first sign in themselves (as another employee after signing out, which
    // clocks that one out). Each test brings about the state it needs (a clock-in, the search's All tab) and answers the
    // dialogs it causes, so that none is left over for the next.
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
            // posted once its position is settled: with no fix on the device, after the 30 s the app waits for one
            _app.WaitUntil(() => ClockedIn()?.IsSynced == true, 120);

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
            _app.Type("NotesEditText", "Gate code 4410");
            _app.Tap("saveButton");
            _app.WaitUntil(() => _app.GetFromServer($"clockevents/get/inprogress?employeeId={Luis}") != "[]", 120);

            var onServer = Assert.Single(JArray.Parse(_app.GetFromServer($"clockevents/get/inprogress?employeeId={Luis}")));
            Assert.Equal((5, 101, 301), ((int)onServer["EventType"], (int)onServer["JobId"], (int)onServer["TaskId"]));
            Assert.Equal("Gate code 4410", (string)onServer["Notes"]);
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
        public void ATokenTheServerNoLongerKnowsSignsOutToTheLoginThatSaysItExpired()
        {
            _app.SignIn();
            _app.Scope.Resolve<IRequestHeaders>()[CSRequestHeaders.TokenHeader] = "forgotten-by-the-server";
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Dialog?.Message == LocalizedStrings.YourLoginHasExpiredOrChanged);

            Assert.Null(App.User);
            Assert.Single(Android.Runtime.AndroidHost.Activities.OfType<LoginActivity>());
            Assert.Equal(LocalizedStrings.YourLoginHasExpiredOrChanged, _app.Dialog?.Message);
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
        }

        [Fact]
        public void TheSignInLinkOpenedFromTheMailSignsIn()
        {
            if (App.User != null)
                _app.SignOut();
            _app.Tap("loginEmailBtn");
            _app.Type("login_link_email", "dana.admin@example.com");
            _app.Tap("login_send_link_btn");
            const string mailed = "Login link for dana.admin@example.com: ";
            _app.WaitUntil(() => _app.ServerOutput.Any(l => l.StartsWith(mailed)));
            var link = _app.ServerOutput.Last(l => l.StartsWith(mailed)).Substring(mailed.Length);
            _app.Do(() => Android.Runtime.AndroidHost.StartActivity(new Intent(_app.CurrentActivity, typeof(LinkLoginActivity))
                .SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(link)), null, -1, null));
            _app.WaitUntil(() => App.User != null && _app.CurrentActivity is MainActivity);

            Assert.Equal("dana.admin@example.com", App.User?.Email);
            Assert.IsType<MainActivity>(_app.CurrentActivity);
        }

        [Fact]
        public void AnEmployeeWhoMayEditOnlyHerNotesSavesTheNoteOfHerOwnEntry()
        {
            _app.SignIn();
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Find<View>("timesheetItemBtnEdit") != null, 10);
            if (_app.Find<View>("timesheetItemBtnEdit") == null)
                _app.Tap("timeSheetsBackActionView"); // her sample entries are on the two days before today
            _app.WaitUntil(() => _app.Find<View>("timesheetItemBtnEdit") != null);
            _app.Tap("timesheetItemBtnEdit");
            _app.WaitUntil(() => _app.Find<View>("timesheets_edit_edit_text_notes") != null);
            _app.Type("timesheets_edit_edit_text_notes", "Left early for the inspection");
            _app.Menu("menu_save");

            Assert.IsType<MainActivity>(_app.CurrentActivity);
            Assert.Contains(JArray.Parse(_app.GetFromServer("clockevents/get")), c => (string)c["Notes"] == "Left early for the inspection");
        }

        [Fact]
        public void ACrewMemberWhoMayNotEditTimeIsNotLetAddTime()
        {
            _app.SignIn();
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Find<View>("fabAddBtn") != null);
            _app.Tap("fabAddBtn");

            Assert.IsType<MainActivity>(_app.CurrentActivity);
            Assert.Equal(LocalizedStrings.YoureNotPermittedToPerformThisAction, _app.Dialog?.Message);
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
        }

        private string WeekShown()
        {
            _app.WaitUntil(() => _app.Find<TextView>("selectedWeek")?.Text is string week && week != LocalizedStrings.LoadingDotDotDot);
            return _app.Text("selectedWeek");
        }

        [Fact]
        public void TheScheduleArrowsMoveToTheNextWeekAndBack()
        {
            _app.SignIn();
            _app.Menu("opt_schedule");
            var thisWeek = WeekShown();
            _app.Tap("forwardImg");
            var nextWeek = WeekShown();
            _app.Tap("backImg");

            Assert.NotEqual(thisWeek, nextWeek);
            Assert.Equal(thisWeek, WeekShown());
        }

        [Fact]
        public void TheTimesheetShowsTheNewTotalWhenComingBackFromAnEdit()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Find<View>("timesheetItemBtnEdit") != null);
            var total = _app.Text("dayTotalTotalView");
            _app.Tap("timesheetItemBtnEdit");
            _app.WaitUntil(() => _app.Find<View>("timesheets_edit_button_pick_end_time") != null);
            _app.Tap("timesheets_edit_button_pick_end_time");
            _app.Do(() => ((Android.App.TimePickerDialog)_app.Dialog).PickTime(1, 0));
            _app.Menu("menu_save");
            _app.WaitUntil(() => _app.Find<TextView>("dayTotalTotalView")?.Text != total);

            Assert.NotEqual(total, _app.Text("dayTotalTotalView"));
        }

        [Fact]
        public void TheScheduleShowsItsAddButtonToTheAdminWhenItFirstOpens()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_schedule");
            WeekShown();

            Assert.NotNull(_app.Find<View>("addTimeBtn"));
        }

        private List<string> ShiftStarts(int weekIndex)
            => JObject.Parse(_app.GetFromServer($"schedule/employee/1?WeekIndex={weekIndex}"))["Schedules"].Select(s => (string)s["Start"]).ToList();

        // The app's schedule service makes the admin a weekly series on the first two days of the week that many weeks
        // ahead (the sample company's week starts on Monday), ending with that week; the schedule shows that week and the
        // second shift's details.
        private void OpenTheSecondShiftOfANewSeries(int weekIndex)
        {
            var weekStart = (DateTime)JObject.Parse(_app.GetFromServer($"schedule/employee/1?WeekIndex={weekIndex}"))["WeekStart"];
            var created = _app.Scope.Resolve<IScheduleService>().CreateScheduleEvent(new ScheduleEditModel
            {
                SelectedEmployeeIds = new[] { 1 }, SelectedJobId = 101, StartDate = weekStart.Date, EndDate = weekStart.Date,
                StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(12),
                DoesRepeat = true, Cycle = RepeatCycle.Weekly, RepeatDays = RepeatDaysFlags.Monday | RepeatDaysFlags.Tuesday, RepeatEndsOn = weekStart.Date.AddDays(6)
            }).Result;
            Assert.Equal(2, created.Data.Count());
            _app.Menu("opt_timeSheets");
            _app.Menu("opt_schedule"); // from another screen, so that it opens on this week
            for (var i = 0; i < weekIndex; i++)
            {
                WeekShown();
                _app.Tap("forwardImg");
            }
            _app.Row("scheduleListView", 3);
        }

        [Fact]
        public void OnlyThisInstanceDeletesOneShiftOfASeries()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenTheSecondShiftOfANewSeries(1);
            _app.Menu("task_code_menu_delete");
            _app.Tap("deleteChoseSchedule_header_block");
            _app.WaitUntil(() => ShiftStarts(1).Count < 2);

            Assert.Single(ShiftStarts(1));
        }

        [Fact]
        public void FutureShiftsInSeriesLeavesTheEarlierShiftsAsTheyWere()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenTheSecondShiftOfANewSeries(2);
            var before = ShiftStarts(2);
            _app.Menu("task_code_menu_edit");
            _app.Tap("start_time");
            _app.Do(() => ((Android.App.TimePickerDialog)_app.Dialog).PickTime(9, 0));
            _app.Menu("action_save");
            _app.Tap("option2");
            _app.WaitUntil(() => !ShiftStarts(2).SequenceEqual(before));

            var after = ShiftStarts(2);
            Assert.Equal(before[0], after[0]);
            Assert.NotEqual(before[1], after[1]);
        }

        [Fact]
        public void TheTimeOffScreenShowsARequestSentAndThenCancelledWhenComingBack()
        {
            _app.SignIn();
            _app.Menu("opt_timeoffs");
            _app.WaitUntil(() => _app.Find<View>("requestedHoursValue") != null);
            var requested = _app.Text("requestedHoursValue");
            _app.Menu("timeoff_request");
            _app.Tap("rbFullDays");
            _app.Tap("btn_action");
            _app.Tap("btn_action");
            _app.Tap("btn_action");
            _app.WaitUntil(() => _app.Find<TextView>("requestedHoursValue")?.Text != requested);
            var withTheRequest = _app.Text("requestedHoursValue");
            _app.Do(() => ((View)_app.Find<View>("policyConDate").Parent).PerformClick());
            _app.Tap("cancel_request");
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            _app.WaitUntil(() => _app.Find<TextView>("requestedHoursValue")?.Text != withTheRequest);

            Assert.NotEqual(requested, withTheRequest);
            Assert.Equal(requested, _app.Text("requestedHoursValue"));
        }

        [Fact]
        public void TheTimeOffListShowsTheStatusItsHeadingNamesWhenComingBackFromANewRequest()
        {
            _app.SignIn();
            _app.Menu("opt_timeoffs");
            _app.WaitUntil(() => _app.Find<View>("requestTypeValue") != null);
            _app.Tap("requestTypeValue");
            _app.Do(() => _app.Dialog.PerformItemClick(1)); // Approved: the sample's "Family visit"
            _app.Menu("timeoff_request");
            _app.Tap("rbFullDays");
            _app.Tap("btn_action");
            _app.Tap("btn_action");
            _app.Tap("btn_action");
            _app.WaitUntil(() => _app.Find<View>("policyConDate") != null);

            Assert.Equal(LocalizedStrings.PendingRequests, _app.Text("requestTypeValue"));
            Assert.DoesNotContain("Family visit", Texts("policyConDescription"));
        }

        private void OpenJobsTabOfTheSearch()
        {
            _app.Menu("toolbar_timeclock_search");
            _app.Do(() => _app.Find<TabLayout>("job_customer_container_tabs").Tabs.Single(t => t.Text == LocalizedStrings.Jobs).Select());
            _app.WaitUntil(() => _app.Find<RecyclerView>("recycler_view_with_refresh_control")?.GetAdapter()?.ItemCount > 0);
        }

        private static int RowOf(RecyclerView list, string text) => list.ViewHolders.ToList().FindIndex(h => h.ItemView.Descendants().OfType<TextView>().Any(t => t.Text == text));

        [Fact]
        public void TheJobsTabOfTheSearchListsTheJobsThenTheAddJobButton()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenJobsTabOfTheSearch();

            var rows = _app.Find<RecyclerView>("recycler_view_with_refresh_control").ViewHolders;
            var names = rows.Select(r => r.ItemView.FindViewById<TextView>(ResourceTable.GetId("id", "job_name_tv"))?.Text).Where(n => n != null).ToList();
            Assert.Contains("Alder Street duplex", names);
            Assert.DoesNotContain("", names);
            Assert.NotNull(rows.Last().ItemView.FindViewById<Button>(ResourceTable.GetId("id", "AddJobButton")));
            Assert.Null(_app.Find<View>("search_results_message_txt"));
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void AnEditedJobKeepsItsStageGeofenceAndRestrictionsAndStaysActive()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenJobsTabOfTheSearch();
            _app.Row("recycler_view_with_refresh_control", RowOf(_app.Find<RecyclerView>("recycler_view_with_refresh_control"), "Marsh residence deck"));
            _app.Menu("menu_job_details_edit");
            _app.Type("edit_description", "New cedar deck, stairs and rail.");
            _app.Menu("toolbar_save");

            var job = JObject.Parse(_app.GetFromServer("job/get/102"));
            Assert.Equal("New cedar deck, stairs and rail.", (string)job["Description"]);
            Assert.Equal((true, 1, "job_102"), ((bool)job["IsActive"], (int)job["JobStage"]["StageId"], (string)job["Geofence"]["Identifier"]));
            Assert.Equal(new[] { 301, 303 }, job["RestrictTaskIdsList"].Values<int>());
            Assert.Equal(102, (int)job["JobAddress"]["JobId"]);
            _app.Do(AndroidHost.PressBack);
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void AJobAndATaskAddedFromThePickersAreListedThere()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Tap("clockin_clockinbutton");
            _app.WaitUntil(() => _app.Find<RecyclerView>("jobPicker_recyclerView")?.GetAdapter()?.ItemCount > 0);
            _app.Tap("jobPicker_fab");
            _app.Type("edit_name", "Harbor fence");
            _app.Menu("toolbar_save");
            _app.WaitUntil(() => RowOf(_app.Find<RecyclerView>("jobPicker_recyclerView"), "Harbor fence") > 0);
            Assert.True(RowOf(_app.Find<RecyclerView>("jobPicker_recyclerView"), "Harbor fence") > 0);
            _app.Row("jobPicker_recyclerView", RowOf(_app.Find<RecyclerView>("jobPicker_recyclerView"), "Harbor fence"));
            _app.Tap("add_btn");
            _app.Type("name", "Fence posts");
            _app.Menu("save");
            _app.WaitUntil(() => RowOf(_app.Find<RecyclerView>("recycler_view"), "Fence posts") >= 0);

            Assert.True(RowOf(_app.Find<RecyclerView>("recycler_view"), "Fence posts") >= 0);
            _app.Do(AndroidHost.PressBack);
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void TheJobAndTaskPickersShowNoAddButtonToACrewMemberWhoMayNotAdd()
        {
            _app.SignIn();
            _app.Tap("clockin_clockinbutton");
            _app.WaitUntil(() => _app.Find<RecyclerView>("jobPicker_recyclerView")?.GetAdapter()?.ItemCount > 0);
            Assert.Null(_app.Find<View>("jobPicker_fab"));
            _app.Row("jobPicker_recyclerView", 1);
            _app.WaitUntil(() => _app.Find<RecyclerView>("recycler_view")?.GetAdapter()?.ItemCount > 0);

            Assert.Null(_app.Find<View>("add_btn"));
            _app.Do(AndroidHost.PressBack);
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void TheJobPickerSaysSoWhenASearchFindsNoJob()
        {
            _app.SignIn();
            _app.Tap("clockin_clockinbutton");
            _app.WaitUntil(() => _app.Find<RecyclerView>("jobPicker_recyclerView")?.GetAdapter()?.ItemCount > 0);
            _app.Do(() => _app.Find<AndroidX.AppCompat.Widget.SearchView>("jobPicker_searchView").SetQuery("Lighthouse", false));

            Assert.Equal(LocalizedStrings.NoMatchingJobs, _app.Text("searchResultsLabel"));
            _app.Do(AndroidHost.PressBack);
        }

        [Fact]
        public void DwellingAtAJobsGeofenceShowsItsOnSiteNotification()
        {
            _app.SignIn();

            Assert.True(GeofencingClient.Trigger("job_101", Android.Gms.Location.Geofence.GeofenceTransitionDwell));
            _app.WaitUntil(() => AndroidHost.Notifications.Values.Any(n => n.Title == "On site"), 20);
            Assert.Contains(AndroidHost.Notifications.Values, n => n.Title == "On site" && n.Text.Contains("Alder Street duplex"));
        }

        private void ClockInIfNotClockedIn()
        {
            if (ClockedIn() != null)
                return;
            _app.Tap("clockin_clockinbutton");
            _app.Row("jobPicker_recyclerView", 1);
            _app.Row("recycler_view", 1);
        }

        [Fact]
        public void AClockInArmsTheAutomaticClockOutAfterTheMaximumTime()
        {
            _app.SignIn();
            ClockInIfNotClockedIn();
            var handler = _app.Scope.Resolve<IEnumerable<Core.ApplicationHandler>>().OfType<Core.Handlers.ClockTimeoutHandler>().Single();
            var timers = (System.Collections.IDictionary)typeof(Core.Handlers.ClockTimeoutHandler).GetField("_listeners", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(handler);
            _app.WaitUntil(() => timers.Contains(ClockedIn().LocalId), 90);

            Assert.True(timers.Contains(ClockedIn().LocalId));
        }

        [Fact]
        public void TheAutomaticClockOutAfterTheMaximumTimeShowsItsNotification()
        {
            _app.SignIn();
            ClockInIfNotClockedIn();
            var handler = _app.Scope.Resolve<IEnumerable<Core.ApplicationHandler>>().OfType<Core.Handlers.ClockTimeoutHandler>().Single();
            var timeClock = _app.Scope.Resolve<TimeTracking.ITimeClock>();
            _app.WaitUntil(() => timeClock[Amy] is TimeTracking.States.ClockEventEmployeeState);

            // what the handler's timer runs when the maximum time is up
            var clockOut = typeof(Core.Handlers.ClockTimeoutHandler).GetMethod("ClockOut", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ((System.Threading.Tasks.Task)clockOut.Invoke(handler, new object[] { timeClock[Amy] })).Wait();

            Assert.Null(ClockedIn());
            Assert.Contains(AndroidHost.Notifications.Values, n => n.Title == LocalizedStrings.ClockedOut && n.Text == "Your clock has expired. The maximum time allowed for a single clock in is 3 hours.");
        }

        [Fact]
        public void TheKioskPanelShowsTheServersForecastAtTheDevicesLocation()
        {
            _app.SignIn("yard.kiosk@example.com", "Harbor-kiosk-4");
            _app.Do(() => FusedLocationProviderClient.Publish(new Android.Locations.Location("fused") { Latitude = 45.5232, Longitude = -122.6766, Accuracy = 10 }));
            _app.Menu("opt_kioskClock");
            _app.WaitUntil(() => !string.IsNullOrEmpty(_app.Find<TextView>("kiosk_weather")?.Text));

            Assert.Matches(@"^\d+° [A-Z][a-z ]+$", _app.Text("kiosk_weather"));
        }

        [Fact]
        public void TheKioskHelpListsTheKioskEmployees()
        {
            _app.SignIn("yard.kiosk@example.com", "Harbor-kiosk-4");
            if (!(_app.CurrentActivity is KioskActivity))
                _app.Menu("opt_kioskClock");
            _app.Tap("pin_pad_help");
            _app.WaitUntil(() => _app.Find<RecyclerView>("kiosk_help_employees")?.GetAdapter()?.ItemCount > 0);

            Assert.Equal(4, _app.Find<RecyclerView>("kiosk_help_employees").GetAdapter().ItemCount);
            Assert.Equal("Dana Reyes", _app.Text("loginDropDownEmployeeNameText"));
            _app.Do(Android.Runtime.AndroidHost.PressBack);
        }

        private int BreaksOnServer(int employeeId) => JArray.Parse(_app.GetFromServer($"clockevents/get/inprogress?employeeId={employeeId}")).Sum(e => ((JArray)e["Breaks"]).Count);

        private void ChooseInDialog(string item) => _app.Do(() => _app.Dialog.PerformItemClick(Enumerable.Range(0, _app.Dialog.Adapter.Count).First(i => _app.Dialog.Adapter.GetItem(i).ToString() == item)));

        [Fact]
        public void ACrewBreakTakenWithoutALocationIsOnTheServerAtOnce()
        {
            _app.SignIn("luis.foreman@example.com", "Harbor-crew-2");
            _app.Menu("opt_crewClock");
            _app.Row("crewClockRecView", 2);
            _app.Menu("action_save");
            ChooseInDialog(LocalizedStrings.StartCrewBreak);
            Android.Locations.LocationManager.ProvidersEnabled = false;
            try
            {
                _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
                _app.WaitUntil(() => BreaksOnServer(Luis) > 0 && _app.Dialog?.Message == LocalizedStrings.CrewOnBreak, 20);
            }
            finally
            {
                Android.Locations.LocationManager.ProvidersEnabled = true;
            }

            Assert.Equal(1, BreaksOnServer(Luis));
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
        }

        [Fact]
        public void WhosWorkingNowViewDetailsShowsTheEmployee()
        {
            _app.SignIn("luis.foreman@example.com", "Harbor-crew-2");
            _app.Menu("opt_whosworkingnow");
            _app.WaitUntil(() => _app.Find<View>("viewDetailsButton") != null);
            var name = _app.Text("employeeName");
            _app.Tap("viewDetailsButton");

            Assert.Equal(name, _app.Text("TextView_EmployeeName"));
            _app.Tap("CommentDetailView_imageView_close");
        }

        [Fact]
        public void TheCrewClockedOutFromTheConfirmPageIsListedAgainWithNoDialogLeft()
        {
            _app.SignIn("luis.foreman@example.com", "Harbor-crew-2");
            _app.Menu("opt_crewClock");
            _app.Row("crewClockRecView", 2);
            _app.Menu("action_save");
            ChooseInDialog(LocalizedStrings.ClockCrewOut);
            _app.Tap("clock_in_button");
            _app.WaitUntil(() => _app.Find<RecyclerView>("crewClockRecView")?.GetAdapter()?.ItemCount > 0);

            Assert.Equal(3, _app.Find<RecyclerView>("crewClockRecView").GetAdapter().ItemCount);
            Assert.DoesNotContain(Android.Runtime.AndroidHost.Dialogs.OfType<Android.App.AlertDialog>(), d => d.Message == LocalizedStrings.ClockingOut);
            _app.WaitUntil(() => _app.Dialog?.Message == LocalizedStrings.ClockedOut);
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
        }

        [Fact]
        public void AQuoteStatusChosenLeavesNoProgressDialog()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_quote");
            _app.Row("recycler_view", 0);
            _app.Menu("update_status");
            _app.Row("quotes_stages_recyclerview", 3);

            Assert.Equal("Accepted", _app.Text("quoteStatusLabel"));
            Assert.DoesNotContain(Android.Runtime.AndroidHost.Dialogs.OfType<Android.App.AlertDialog>(), d => d.Message == LocalizedStrings.UpdatingQuoteStatusDotDotDot);
        }

        [Fact]
        public void EmailSettingsChosenAreSavedOnTheServerAndShownAgain()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_settings");
            _app.Row("recycler_view", 10);
            _app.Do(() => _app.Find<Android.Widget.Spinner>("email_settings_followed_options_spinner").SetSelection(1));
            _app.Tap("email_settings_save_button");
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            _app.Do(Android.Runtime.AndroidHost.PressBack);
            _app.Row("recycler_view", 10);

            Assert.Equal(1, _app.Find<Android.Widget.Spinner>("email_settings_followed_options_spinner").SelectedItemPosition);
            Assert.Equal((int)Models.EmailNotificationType.Daily, (int)JObject.Parse(_app.GetFromServer("employee/get/1"))["FollowedOption"]);
            BackToTimeClock();
        }

        [Fact]
        public void ACustomersQuotesTabListsItsQuotes()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Marsh", 3);
            Android.Runtime.AndroidHost.ClearToasts();
            _app.Do(() => _app.Find<Google.Android.Material.Tabs.TabLayout>("tabsControl").GetTabAt(1).Select());
            _app.WaitUntil(() => _app.Find<View>("QuoteCustomerAndRefNumber") != null);

            Assert.Equal("1001", _app.Text("QuoteCustomerAndRefNumber"));
            Assert.Null(Android.Runtime.AndroidHost.LastToast);
            BackToTimeClock();
        }

        [Fact]
        public void AnEditedCustomerIsHandedOutWithoutTheEditingDevicesOwnContactId()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Marsh", 3);
            _app.Menu("customer_details_edit");
            _app.Type("IndividualStreetAddress", "9 Heron Court");
            _app.Menu("SaveMenuButton");
            _app.WaitUntil(() => (string)JObject.Parse(_app.GetFromServer("customer/get/202"))["Street"] == "9 Heron Court");

            var customer = JObject.Parse(_app.GetFromServer("customer/get/202"));
            Assert.Equal(("9 Heron Court", 402), ((string)customer["Street"], (int)customer["IndividualContactId"]));
            Assert.Null((int?)customer["RemoteIndividualContactId"]);
            BackToTimeClock();
        }

        [Fact]
        public void AJobsDetailsShowItsCustomerAndContactsAndAQuoteCreatedFromItKeepsTheCustomer()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Alder", 1);

            Assert.Equal("Alder Street Holdings", _app.Text("job_details_index__customer_text"));
            Assert.Contains("CONTACTS", _app.Find<Google.Android.Material.Tabs.TabLayout>("tabsControl").Tabs.Select(t => t.Text));
            _app.Menu("menu_job_details_create_quote");
            Assert.Equal("Alder Street Holdings", _app.Text("qaeCustomerNameTextView"));
            BackToTimeClock();
        }

        [Fact]
        public void AFollowedJobOpensWithUnfollowAndTappingItUnfollows()
        {
            string FollowItem() => _app.CurrentActivity.Menu.FindItem(Resource.Id.menu_job_details_follow).TitleFormatted.ToString();
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Alder", 1);

            Assert.Equal(LocalizedStrings.Unfollow, FollowItem());
            _app.Menu("menu_job_details_follow");
            Assert.Equal(LocalizedStrings.Follow, FollowItem());
            BackToTimeClock();
        }

        [Fact]
        public void AContactAddedFromAJobsContactsTabIsPostedForTheJobsCustomerAndListedThere()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Alder", 1);
            _app.Do(() => _app.Find<TabLayout>("tabsControl").Tabs.Single(t => t.Text == "CONTACTS").Select());
            TapText("Contact");
            // the job's customer is a business: its contact has a job title, not a relationship
            _app.WaitUntil(() => _app.Find<View>("customer_contact_edit_jobtitle") != null);
            Assert.Equal((true, false), (_app.Find<View>("customer_contact_edit_jobtitle") != null, _app.Find<View>("customer_contact_edit_relationship") != null));
            _app.Type("customer_contact_edit_first_name", "Noor");
            _app.Type("customer_contact_edit_last_name", "Haddad");
            _app.Menu("menu_save");
            _app.WaitUntil(() => Texts("contact_name").Contains("Noor Haddad"));

            Assert.Contains("Noor Haddad", Texts("contact_name"));
            Assert.Contains(JObject.Parse(_app.GetFromServer("customer/get/201"))["Contacts"], c => (string)c["LastName"] == "Haddad" && c["JobIds"].Values<int>().Contains(101));
            BackToTimeClock();
        }

        [Fact]
        public void AJobsCommentsAreListedAndOneIsEditedThenDeletedFromItsMenu()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Alder", 1);
            TapText("Comment");
            _app.Type("comment_text", "Lumber arrives Monday");
            _app.Tap("ok");

            Assert.Equal(new[] { "Dana Reyes", "Luis Okafor" }, Texts("name"));
            Assert.Equal(new[] { "Lumber arrives Monday", "North wall is ready for inspection." }, Texts("text"));
            Assert.All(Texts("date"), date => Assert.NotEmpty(date));
            _app.Tap("more");
            _app.Do(() => Android.Runtime.AndroidHost.ShownPopupMenu.PerformItemClick(Resource.Id.action_edit));
            _app.Type("comment_text", _app.Text("comment_text") + " at 7");
            _app.Tap("ok");
            Assert.Equal("Lumber arrives Monday at 7", Texts("text").First());
            _app.Tap("more");
            _app.Do(() => Android.Runtime.AndroidHost.ShownPopupMenu.PerformItemClick(Resource.Id.action_delete));
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            Assert.Equal(new[] { "North wall is ready for inspection." }, Texts("text"));
            BackToTimeClock();
        }

        [Fact]
        public void AnotherEmployeeIsChosenForATimesheetEntryFromTheEmployeeList()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            _app.Menu("opt_timeSheets");
            _app.WaitUntil(() => _app.Find<View>("timesheetItemBtnEdit") != null);
            _app.Tap("timesheetItemBtnEdit");
            _app.WaitUntil(() => _app.Find<View>("timesheets_edit_button_change_employee") != null);
            _app.Tap("timesheets_edit_button_change_employee");
            _app.Row("employees_recycler", 2);

            Assert.Equal("Luis Okafor", _app.Text("masterclock_view_employee_chip_full_name"));
            _app.Do(Android.Runtime.AndroidHost.PressBack);
            _app.Do(() => _app.Dialog.PerformButtonClick((int)DialogButtonType.Positive));
            _app.Menu("opt_timeclock");
        }

        [Fact]
        public void AQuotesStatusChangeIsPostedOnce()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            var history = _app.Scope.Resolve<IDataAccess<QuoteStatusHistory>>();
            history.InsertOrReplace(new QuoteStatusHistory { Id = 50, QuoteId = 1, Status = Models.QuoteStatusType.Accepted, DateCreated = System.DateTime.UtcNow });

            _app.Scope.Resolve<Services.IQuoteService>().SendQuotes().Wait();

            Assert.Empty(history.Get());
        }

        [Fact]
        public void ACommentMentioningLuisReachesHisNotificationFeed()
        {
            _app.SignIn("dana.admin@example.com", "Harbor-admin-1");
            OpenSearchResult("Alder", 1);
            TapText("Comment");
            _app.Tap("button_mention");
            _app.Row("mentionSearchRv", 2);
            _app.Type("comment_text", _app.Text("comment_text") + "please check the sills");
            _app.Tap("ok");
            BackToTimeClock();
            _app.SignIn("luis.foreman@example.com", "Harbor-crew-2");
            _app.Menu("opt_notification");
            _app.WaitUntil(() => _app.Find<View>("notification_item_initials_text") != null);

            Assert.Equal("DR", _app.Text("notification_item_initials_text"));
            Assert.Equal("@Luis Okafor please check the sills", _app.Text("notification_item_description"));
        }

        private IEnumerable<string> Texts(string idName)
        {
            var id = Android.Runtime.ResourceTable.GetId("id", idName);
            return _app.CurrentActivity.Window.DecorView.Descendants().OfType<Android.Widget.TextView>().Where(v => v.Id == id && v.IsShown).Select(v => v.Text).ToList();
        }

        private void TapText(string text)
            => _app.Do(() => _app.CurrentActivity.Window.DecorView.Descendants().OfType<Android.Widget.TextView>().First(v => v.IsShown && v.Text == text).PerformClick());

        /// <summary>Searches the jobs and customers from the time clock (its All tab) and opens the found row.</summary>
        private void OpenSearchResult(string query, int row)
        {
            _app.Menu("toolbar_timeclock_search");
            _app.Do(() => _app.Find<TabLayout>("job_customer_container_tabs").GetTabAt(0).Select()); // it opens on the tab chosen last
            _app.WaitUntil(() => _app.Find<Android.Widget.SearchView>("search_view") != null);
            _app.Do(() => _app.Find<Android.Widget.SearchView>("search_view").SetQuery(query, false));
            _app.Row("recycler_view", row);
            _app.Wait();
        }

        private void BackToTimeClock()
        {
            for (var i = 0; i < 5 && _app.Find<View>("clockin_clockinbutton") == null; i++)
                _app.Do(Android.Runtime.AndroidHost.PressBack);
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
            ClockInIfNotClockedIn();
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
            _app.WaitUntil(() => _app.Find<RecyclerView>("recycler_view") is RecyclerView tasks && RowOf(tasks, "Sheathing") >= 0);
            _app.Row("recycler_view", RowOf(_app.Find<RecyclerView>("recycler_view"), "Sheathing"));
            _app.WaitUntil(() => ClockedIn()?.LocalId != first && _app.Find<TextView>("timeclock_clockin_task_text")?.Text == "Sheathing");

            Assert.Equal(("Alder Street duplex", "Sheathing"), (_app.Text("jobcell_job_name"), _app.Text("timeclock_clockin_task_text")));
            Assert.Equal("Sheathing", ClockedIn().TaskName);
        }
    }
}
