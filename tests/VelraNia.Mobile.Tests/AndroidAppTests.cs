using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Autofac;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI;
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
        public void EmailSettingsChosenAreSavedOnTheServerAndShownAgain()
        {
            LeaveKiosk();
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

        /// <summary>Searches the jobs and customers from the time clock and opens the found row.</summary>
        private void OpenSearchResult(string query, int row)
        {
            _app.Menu("toolbar_timeclock_search");
            _app.Do(() => _app.Find<Android.Widget.SearchView>("search_view").SetQuery(query, false));
            _app.Row("recycler_view", row);
            _app.Wait();
        }

        /// <summary>Leaves the kiosk a test before left open, with the kiosk's own PIN.</summary>
        private void LeaveKiosk()
        {
            if (_app.Find<View>("kiosk_logo_exit_button") == null)
                return;
            _app.Tap("kiosk_logo_exit_button");
            foreach (var digit in "9999")
                _app.Tap("pin_pad_" + digit);
        }

        private void BackToTimeClock()
        {
            for (var i = 0; i < 5 && _app.Find<View>("clockin_clockinbutton") == null; i++)
                _app.Do(Android.Runtime.AndroidHost.PressBack);
        }
    }
}
