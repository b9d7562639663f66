using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.ClockIn;
using VelraNia.Mobile.UI.TimeTracking.ClockIn.Views;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.UI.TimeTracking.Timeline;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // A view as the fragments are: each IObservable member is a subject the test raises, every call is recorded
    public class FakeView : DispatchProxy
    {
        /// <summary>
        /// One subject per observable property name, made on the first get and kept, so the driver
        /// and Raise always reach the same subject.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _subjects = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Only method calls land here; property gets and sets do not. The queue is concurrent
        /// because drivers may call the view from other threads while a test reads it.
        /// </summary>
        public ConcurrentQueue<(string Name, object[] Args)> Calls { get; } = new ConcurrentQueue<(string, object[])>();

        public static (T Object, FakeView Fake) Create<T>(params (string Name, object Value)[] values) where T : class
        {
            // The proxy object is itself the FakeView, which is why the cast through object works.
            var proxy = Create<T, FakeView>();
            var fake = (FakeView)(object)proxy;
            // Preset property values. Any property left out reads as its type's default.
            foreach (var (name, value) in values) fake._values[name] = value;
            return (proxy, fake);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var type = method.ReturnType;
            // A Subject has no replay, so a value raised before the driver subscribes is lost.
            // Tests wait for a later call before raising where that order matters.
            if (method.Name.StartsWith("get_") && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
                return _subjects.GetOrAdd(method.Name.Substring(4), _ => Activator.CreateInstance(typeof(Subject<>).MakeGenericType(type.GetGenericArguments())));
            if (method.Name.StartsWith("set_"))
                return _values[method.Name.Substring(4)] = args[0];
            if (method.Name.StartsWith("get_"))
                return _values.TryGetValue(method.Name.Substring(4), out var v) ? v : Default(type);
            Calls.Enqueue((method.Name, args));
            // A plain Task gets a completed one so that awaiting a view method goes straight on.
            return type == typeof(Task) ? Task.CompletedTask : Default(type);
        }

        /// <summary>
        /// System.Void counts as a value type, and Activator cannot create it, so void is excluded
        /// here.
        /// </summary>
        private static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;

        public void Raise(string observable, object value)
        {
            // First throws if the driver never read this observable, so raising an event the
            // driver never read fails the test at once.
            var subject = _subjects.First(s => s.Key == observable).Value;
            // OnNext is found by reflection because the subject's element type is only known at
            // run time. The value must fit that type.
            subject.GetType().GetMethod("OnNext").Invoke(subject, new[] { value });
        }

        public void Appear(object view)
        {
            // The driver gets the view as ready first and only then sees it visible.
            Raise(nameof(IView.ViewReady), view);
            Raise(nameof(IView.IsVisible), true);
        }

        public object[] WaitFor(string method, int count = 1)
        {
            // 200 tries at 25 ms give about 5 seconds before the timeout.
            for (var i = 0; i < 200; i++)
            {
                // count is 1-based and counts every earlier call of that name. For example, count
                // 2 returns the second SetData even if the first came long before.
                var call = Calls.Where(c => c.Name == method).Skip(count - 1).FirstOrDefault();
                // A missing call yields the default tuple, whose Name is null.
                if (call.Name != null) return call.Args;
                Thread.Sleep(25);
            }
            throw new TimeoutException(method + " was not called; calls: " + string.Join(", ", Calls.Select(c => c.Name + "(" + string.Join(", ", c.Args ?? new object[0]) + ")")));
        }
    }

    // Each screen as the app opens it: the driver from the app container (through the view factory or the driver's
    // registration), a test double for the screen's view, a signed-in worker
    [Collection("App container")]
    public class ViewDriverTests : IDisposable
    {
        // The app calls a server that is down: what the screens save stays on the device
        private class ServerDown : AppContainer
        {
            public ServerDown(string route) : base(route)
            {
            }
        }

        private readonly LocalHttpServer _server;
        private readonly AppContainer _app;
        /// <summary>
        /// Every request fails with 503 unless a test replaces this answer.
        /// </summary>
        private Func<LocalHttpServer.Request, (int, string)> _answer = r => (503, "");

        public ViewDriverTests()
        {
            // The server calls through the field, so an answer assigned later in a test still
            // takes effect.
            _server = new LocalHttpServer(r => _answer(r));
            _app = new ServerDown(_server.BaseUrl);
            // Worker 7. The comment, clock-in and timeline tests depend on this id.
            _app.SignIn(7);
        }

        public void Dispose()
        {
            _app.Dispose();
            _server.Dispose();
        }

        // The container scope a screen runs in: its view, and what the device gives that the test changes
        private ILifetimeScope Screen<TView>(TView view, Action<ContainerBuilder> device = null) where TView : class
            => _app.Container.BeginLifetimeScope(b =>
            {
                // The registration in the child scope replaces the app's own view for this screen
                // only. ExternallyOwned keeps the scope from disposing the test's fake.
                b.RegisterInstance(view).As<TView>().ExternallyOwned();
                // Device services registered here, such as location or network, override the app's
                // for the same scope.
                device?.Invoke(b);
            });

        [Fact]
        public void ClockInGoesOnToTheJobPickerWhenLocationIsOn()
        {
            var (view, fake) = FakeView.Create<IClockInView>();
            // Only CurrentlyEnabled is preset. It reads true, so location counts as on.
            var (location, _) = FakeView.Create<ILocationService>((nameof(ILocationService.CurrentlyEnabled), true));
            using var container = Screen(view, device => device.RegisterInstance(location).As<ILocationService>());
            var toJobPicker = new ManualResetEventSlim();

            container.Resolve<IViewFactory>().GetView<IClockInView>(new ClockInViewParams { ProceedToJobPicker = toJobPicker.Set });
            fake.Appear(view);
            fake.Raise(nameof(IClockInView.ClockInPressed), null);
            // Waiting for the permission check first makes sure the driver is listening before the
            // status is raised.
            fake.WaitFor(nameof(IClockInView.CheckLocationPermission));
            fake.Raise(nameof(IClockInView.LocationPermissionStatus), true);

            Assert.True(toJobPicker.Wait(5000));
        }

        [Fact]
        public void JobPickerListsTheWorkersJobsAndPicksOne()
        {
            var (view, fake) = FakeView.Create<IJobPickerView>();
            using var container = Screen(view);
            var jobs = container.Resolve<IJobService>();
            jobs.SaveJob(new Job { JobId = 31, Name = "Pump station", JobNumber = "J-31", IsActive = true });
            jobs.SaveJob(new Job { JobId = 32, Name = "Bridge deck", JobNumber = "J-32", IsActive = true });
            var helper = container.Resolve<IPickerHelper>();
            JobPickerItem picked = null;

            container.Resolve<IViewFactory>().GetPickerView<IJobPickerView, JobPickerItem>(new JobPickerParams(
                () => helper.GetJobItems(false, PickerType.JobPicker), item => picked = item, _ => { }, () => Task.FromResult(true)));
            fake.Appear(view);
            var shown = ((IEnumerable<JobPickerItem>)fake.WaitFor(nameof(IJobPickerView.SetData))[0]).ToList();
            fake.Raise(nameof(IJobPickerView.ItemSelected), shown.Single(i => i.Job.JobId == 32));

            // The list order is not part of the check, so the ids are sorted before comparing.
            Assert.Equal(new[] { 31, 32 }, shown.Select(i => i.Job.JobId).OrderBy(i => i));
            Assert.Equal("Bridge deck", picked.Job.Name);
        }

        [Fact]
        public void TaskPickerListsTheJobsTasksAndPicksOne()
        {
            var (view, fake) = FakeView.Create<ITaskPickerView>();
            using var container = Screen(view);
            var job = new Job { JobId = 41, Name = "Substation", JobNumber = "J-41", IsActive = true };
            container.Resolve<IJobService>().SaveJob(job);
            container.Resolve<ITaskService>().SaveTask(new TaskCode { TaskId = 51, Name = "Trenching", Code = "T1", IsActive = true });
            var helper = container.Resolve<IPickerHelper>();
            TaskPickerItem picked = null;

            container.Resolve<IViewFactory>().GetPickerView<ITaskPickerView, TaskPickerItem>(new TaskPickerParams(
                () => helper.GetTaskItems(job, false), item => picked = item, _ => { }, () => Task.FromResult(true)));
            fake.Appear(view);
            var shown = ((IEnumerable<TaskPickerItem>)fake.WaitFor(nameof(ITaskPickerView.SetData))[0]).ToList();
            fake.Raise(nameof(ITaskPickerView.ItemSelected), shown.Single());

            Assert.Equal("Trenching", picked.Task.Name);
        }

        [Fact]
        public void JobSearchNarrowsTheJobsToTheSearchText()
        {
            var (view, fake) = FakeView.Create<IJobSearchIndexView>();
            using var container = Screen(view);
            var jobs = container.Resolve<IJobService>();
            jobs.SaveJob(new Job { JobId = 31, Name = "Pump station", JobNumber = "J-31", IsActive = true });
            jobs.SaveJob(new Job { JobId = 32, Name = "Bridge deck", JobNumber = "J-32", IsActive = true });
            var helper = container.Resolve<IPickerHelper>();

            container.Resolve<IViewFactory>().GetPickerView<IJobSearchIndexView, JobPickerItem>(new JobSearchViewParams(
                () => helper.GetJobItems(false, PickerType.JobSearch), _ => { }, _ => { }, () => Task.FromResult(true)));
            fake.Appear(view);
            // The first SetData is the full list. The filtered list is the second call.
            fake.WaitFor(nameof(IJobSearchIndexView.SetData));
            fake.Raise(nameof(IJobSearchIndexView.SearchTextChanged), "bridge");
            var found = (IEnumerable<JobPickerItem>)fake.WaitFor(nameof(IJobSearchIndexView.SetData), 2)[0];

            Assert.Equal(new[] { 32 }, found.Select(i => i.Job.JobId));
        }

        [Fact]
        public void AddCommentStoresTheWorkersCommentOnTheJob()
        {
            var (view, fake) = FakeView.Create<IAddEditCommentView>();
            using var container = Screen(view);
            var comments = container.Resolve<ICommentService>();

            container.Resolve<IViewFactory>().GetView<IAddEditCommentView>(new AddEditCommentParams { CommentAssociationType = CommentAssociationType.Job, AssociationId = 31 });
            fake.Appear(view);
            fake.Raise(nameof(IAddEditCommentView.OnCommentTextChanged), "Valve replaced");
            fake.Raise(nameof(IAddEditCommentView.OnOkButtonTapped), null);
            fake.WaitFor(nameof(IAddEditCommentView.PopView));

            var comment = comments.GetComments(CommentAssociationType.Job, 31).Result.Single();
            Assert.Equal((7, "Valve replaced"), (comment.EmployeeId, comment.Message));
        }

        [Fact]
        public void AddJobRefusesANameLongerThanTheServerTakes()
        {
            var (view, fake) = FakeView.Create<IJobAddView>();
            using var container = Screen(view);

            container.Resolve<IViewFactory>().GetView<IJobAddView>(new JobTaskAddViewParam());
            fake.Appear(view);
            // 211 characters, one over the 210 the message names.
            fake.Raise(nameof(IJobAddView.SaveTapped), new JobModel { Name = new string('x', 211) });

            Assert.Equal(LocalizedStrings.JobNameMustNotBeMoreThan210Chararacters, fake.WaitFor(nameof(IView.OnError))[0]);
        }

        [Fact]
        public void CustomerEditRefusesACompanyWithoutAName()
        {
            var (view, fake) = FakeView.Create<IAddEditCustomerView>();
            using var container = Screen(view);

            container.Resolve<IViewFactory>().GetView<IAddEditCustomerView>(new AddEditCustomerViewParam(new Customer { Type = CustomerType.Company, BusinessName = "Acme Pipes" }));
            fake.Appear(view);
            // A blank-space name counts as no name.
            fake.Raise(nameof(IAddEditCustomerView.SaveTapped), new Customer { Type = CustomerType.Company, BusinessName = " ", Contacts = new List<Contact>() });

            Assert.Equal(LocalizedStrings.UnableToSaveCompanyWithoutAName, fake.WaitFor(nameof(IView.OnError))[0]);
            // No loading shown means the save was refused before it started.
            Assert.DoesNotContain(fake.Calls, c => c.Name == nameof(IAddEditCustomerView.ShowLoading));
        }

        [Fact]
        public void CustomerAddStoresTheCustomerWithTheServersId()
        {
            // Only the customer upload succeeds. It maps local record 1 to server id 77, and every
            // other request still gets 503.
            _answer = r => r.PathAndQuery.StartsWith("/api/mobile/v2/customer/createList")
                ? (200, "[{\"RemoteId\":1,\"ServerId\":77,\"RecordLevel\":0}]")
                : (503, "");
            var (view, fake) = FakeView.Create<IAddEditCustomerView>();
            using var container = Screen(view);
            var customer = new Customer { Type = CustomerType.Company, BusinessName = "Acme Pipes", Contacts = new List<Contact>() };

            container.Resolve<IViewFactory>().GetView<IAddEditCustomerView>(new AddEditCustomerViewParam(customer));
            fake.Appear(view);
            fake.Raise(nameof(IAddEditCustomerView.SaveTapped), customer);

            Assert.Equal(LocalizedStrings.CustomerSavedSuccessfully, fake.WaitFor(nameof(IAddEditCustomerView.ShowMessage))[0]);
            var stored = container.Resolve<ICustomerService>().GetCustomerByLocalId(customer.Id);
            Assert.Equal(77, stored.CustomerId);
            Assert.True(stored.IsSynced);
        }

        [Fact]
        public void QuoteAddAsksForACustomerBeforeSaving()
        {
            var (view, fake) = FakeView.Create<IQuoteAddEditView>();
            using var container = Screen(view);
            var quote = new Quote { Message = "Replace the main valve" };

            container.Resolve<IViewFactory>().GetView<IQuoteAddEditView>(new QuoteAddEditViewParam(quote));
            fake.Appear(view);
            fake.Raise(nameof(IQuoteAddEditView.OnSaveTapped), quote);

            Assert.Equal(LocalizedStrings.PleaseAddCustomerBeforeSavingQuote, fake.WaitFor(nameof(IQuoteAddEditView.ShowMessage))[0]);
            // A refused quote leaves nothing stored on the device.
            Assert.Empty(container.Resolve<IQuoteService>().GetQuotesAsync().Result);
        }

        [Fact]
        public void QuoteAddStoresTheQuoteAndTakesTheServersId()
        {
            var serverId = Guid.NewGuid();
            // The quote upload answers with a fresh server Guid, so the assertion can tell it
            // apart from any local id.
            _answer = r => r.PathAndQuery.StartsWith("/api/mobile/v2/quote/createList")
                ? (200, "[{\"RemoteId\":1,\"ServerGuid\":\"" + serverId + "\",\"RecordLevel\":0}]")
                : (503, "");
            var (view, fake) = FakeView.Create<IQuoteAddEditView>();
            using var container = Screen(view);
            var quote = new Quote { Message = "Replace the main valve", Customer = new Customer { Id = 3, CustomerId = 12, Type = CustomerType.Company, BusinessName = "Acme Pipes" } };

            container.Resolve<IViewFactory>().GetView<IQuoteAddEditView>(new QuoteAddEditViewParam(quote));
            fake.Appear(view);
            fake.Raise(nameof(IQuoteAddEditView.OnSaveTapped), quote);

            fake.WaitFor(nameof(IQuoteAddEditView.PopView));
            var stored = Assert.Single(container.Resolve<IQuoteService>().GetQuotesAsync().Result);
            Assert.Equal(serverId, stored.QuoteId);
            Assert.True(stored.IsSynced);
        }

        [Fact]
        public void AttestationShowsTheFirstOfItsQuestions()
        {
            var (container, fake) = FakeView.Create<IQuestionContainerView>();
            var (question, _) = FakeView.Create<IQuestionView>();
            // The container driver resolves its question view from this scope, so the pushed view
            // must be this same fake.
            using var scope = Screen(container, device => device.RegisterInstance(question).As<IQuestionView>().ExternallyOwned());
            var questions = new[]
            {
                new UIQuestion(1, "Did you wear a harness?", ResponseType.Text, 1, true, new SingleSelectItem[0]),
                new UIQuestion(2, "Any injuries today?", ResponseType.Text, 2, true, new SingleSelectItem[0])
            };

            scope.Resolve<IViewFactory>().GetView<IQuestionContainerView>(new QuestionContainerParams(new BufferBlock<IEnumerable<UserResponse>>(), questions, false));
            fake.Appear(container);

            Assert.Same(question, fake.WaitFor(nameof(IQuestionContainerView.PushQuestionView))[0]);
            // Position text for the first of two questions, formatted from 1 and 2.
            Assert.Equal(string.Format(LocalizedStrings.IntOfInt, 1, 2), fake.WaitFor(nameof(IQuestionContainerView.SetQuestionViewPositionText))[0]);
        }

        [Fact]
        public void SchedulePickerOpensTheTabChosenLast()
        {
            var tabs = new SchedulerPickerOptions
            {
                TabList = new List<SchedulerTab> { new SchedulerTab(0, "Employees", "", SchedulerPickerType.EMPLOYEE), new SchedulerTab(1, "Jobs", "", SchedulerPickerType.JOB) }
            };
            var (first, firstFake) = FakeView.Create<ISchedulerPickerView>();
            // The first screen's scope is disposed before the second opens, so the chosen tab has
            // to outlive that scope.
            using (var scope = Screen(first))
            {
                scope.Resolve<IViewFactory>().GetView<ISchedulerPickerView>(tabs);
                firstFake.Appear(first);
                firstFake.Raise(nameof(ISchedulerPickerView.PickerTypeSelection), tabs.TabList[1]);
            }
            var (second, secondFake) = FakeView.Create<ISchedulerPickerView>();
            using var again = Screen(second);

            again.Resolve<IViewFactory>().GetView<ISchedulerPickerView>(tabs);
            secondFake.Appear(second);

            // The second argument of PushJobPickerView is the tab being opened.
            Assert.Equal(tabs.TabList[1], secondFake.WaitFor(nameof(ISchedulerPickerView.PushJobPickerView))[1]);
        }

        [Fact]
        public void ReminderWithoutATitleIsNotSaved()
        {
            var (view, fake) = FakeView.Create<IReminderEditView>();
            var (calendar, _) = FakeView.Create<ICalendarBasedTriggerView>();
            // The reminder driver also needs a calendar view, given here as a fake.
            using var container = Screen(view, device => device.RegisterInstance(calendar).As<ICalendarBasedTriggerView>().ExternallyOwned());

            // Resolved by its registration rather than through the view factory.
            container.Resolve<ViewDriver<IReminderEditView>>();
            fake.Appear(view);
            fake.Raise(nameof(IReminderEditView.SaveTapped), null);

            Assert.Equal(LocalizedStrings.ReminderNeedsATitle, fake.WaitFor(nameof(IReminderEditView.Alert))[0]);
        }

        [Fact]
        public async Task SettingsListTheAppUserAndCompanyGroups()
        {
            var (view, fake) = FakeView.Create<ISettingsIndexView>();
            using var container = Screen(view);

            // The driver is created directly with the fake view; Settings is read back from the
            // values the fake stored.
            await new SettingsIndexViewDriver(view).LoadSettings();

            Assert.Equal(new[] { LocalizedStrings.AppInfo, LocalizedStrings.UserSettings, LocalizedStrings.CompanySettings, "" }, view.Settings.Keys);
        }

        [Fact]
        public async Task TheTimelineShowsARunningShiftAfterABreakInProgressAndTitlesATaskSwitch()
        {
            var job = new Job { JobId = 33, Name = "Porch", JobNumber = "J-33", IsActive = true };
            var steps = new TaskCode { TaskId = 46, Name = "Steps", Code = "ST", IsActive = true };
            var rails = new TaskCode { TaskId = 47, Name = "Rails", Code = "RA", IsActive = true };
            // These saves go to the app container, so every later scope sees the job and tasks.
            _app.Resolve<IJobService>().SaveJob(job);
            _app.Resolve<ITaskService>().SaveTask(steps);
            _app.Resolve<ITaskService>().SaveTask(rails);
            var timeClock = _app.Resolve<ITimeClock>();
            // The clock is loaded for a sign-in before the first clock-in.
            await timeClock.ReloadAsync(ContextEventType.Login);
            await timeClock.ClockIn(7, job, steps, ClockEvent.EventTypeMobile);
            // The indexer's state must be ClockedInState here and OnBreakState after StartBreak,
            // or the casts throw.
            await timeClock.StartBreak((ClockedInState)timeClock[7]);
            await timeClock.EndBreak((OnBreakState)timeClock[7]);
            var (view, fake) = FakeView.Create<ITimelineView>();
            using var container = Screen(view);

            container.Resolve<ViewDriver<ITimelineView>>();
            fake.Appear(view);
            var shift = ((IEnumerable<TimelineJobItem>)fake.WaitFor(nameof(ITimelineView.LoadData))[0]).Single();
            // Clocking in to another task while still clocked in is the switch the timeline
            // titles.
            await timeClock.ClockIn(7, job, rails, ClockEvent.EventTypeMobile);
            // Hiding and showing again makes the timeline load a second time. The second LoadData
            // call is what the test waits for.
            fake.Raise(nameof(IView.IsVisible), false);
            fake.Raise(nameof(IView.IsVisible), true);
            var switched = ((IEnumerable<TimelineJobItem>)fake.WaitFor(nameof(ITimelineView.LoadData), 2)[0]).Single();

            // After the break ends the shift is still running, so it shows as in progress rather
            // than a duration.
            Assert.Equal(LocalizedStrings.InProgress, shift.JobDurationDisplay);
            Assert.StartsWith(LocalizedStrings.Switch, switched.Items.First().Description);
        }

        [Fact]
        public void SyncViewTellsThatSyncNeedsANetwork()
        {
            var (view, fake) = FakeView.Create<ISyncView>();
            // Nothing is preset, so every bool property of this network fake reads false.
            var (offline, _) = FakeView.Create<INetworkStatus>();
            using var container = Screen(view, device => device.RegisterInstance(offline).As<INetworkStatus>());

            var driver = container.Resolve<ViewDriver<ISyncView>>();
            fake.Appear(view);
            fake.Raise(nameof(ISyncView.SyncNowButtonPressed), null);

            Assert.Same(view, driver.View);
            Assert.Equal(LocalizedStrings.NoNetwork, fake.WaitFor(nameof(ISyncView.OnErrorWithHeader))[0]);
        }
    }
}
