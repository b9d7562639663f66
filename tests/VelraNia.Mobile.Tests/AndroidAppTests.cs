using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Autofac;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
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
        // ahead (the server stand-in repeats it every Recurrence.Days = 1 day, Cycle = 2 times); the schedule shows that
        // week and the second shift's details.
        private void OpenTheSecondShiftOfANewSeries(int weekIndex)
        {
            var weekStart = (DateTime)JObject.Parse(_app.GetFromServer($"schedule/employee/1?WeekIndex={weekIndex}"))["WeekStart"];
            var created = _app.Scope.Resolve<IScheduleService>().CreateScheduleEvent(new ScheduleEditModel
            {
                SelectedEmployeeIds = new[] { 1 }, SelectedJobId = 101, StartDate = weekStart.Date, EndDate = weekStart.Date,
                StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(12),
                DoesRepeat = true, Cycle = RepeatCycle.Weekly, RepeatDays = RepeatDaysFlags.Sunday, RepeatEndsOn = weekStart.Date.AddDays(6)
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
    }
}
