using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Synchronization;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // The app's container whose Web API clients call a local server: it hands out one job and one clock event in
    // progress (its break ended on the server), and stores the clock events posted to it under server ids from 900 on.
    public class ServerAppContainer : AppContainer
    {
        /// <summary>
        /// The server is created first so its address can go to the base constructor, and it is
        /// kept for disposal and for request checks.
        /// </summary>
        public ServerAppContainer() : this(new LocalHttpServer(Answer))
        {
        }

        private ServerAppContainer(LocalHttpServer server) : base(server.BaseUrl)
        {
            Server = server;
        }

        public LocalHttpServer Server { get; }

        private static (int, string) Answer(LocalHttpServer.Request request)
        {
            // Paths are matched by prefix, so query strings such as LastSync don't affect the
            // answer.
            if (request.PathAndQuery.StartsWith("/api/mobile/v2/job/syncpackage"))
            {
                return (200, "{ \"SyncDate\": \"2026-03-02T10:00:00Z\", \"Inserts\": [ { \"JobId\": 77, \"Name\": \"Barn\", \"JobNumber\": \"J-77\", \"IsActive\": true } ], \"Updates\": [], \"Deletes\": [] }");
            }
            if (request.PathAndQuery.StartsWith("/api/mobile/v2/clockevents/get/inprogress"))
            {
                return (200, "[ { \"ClockEventId\": 950, \"EmployeeId\": 302, \"JobId\": 77, \"TaskId\": 5, \"Start\": \"2026-03-02T08:00:00+00:00\", \"Breaks\": [ { \"ClockEventBreakId\": 960, \"ClockEventId\": 950, \"Start\": \"2026-03-02T09:00:00Z\", \"End\": \"2026-03-02T09:15:00Z\" } ] } ]");
            }
            if (request.PathAndQuery.StartsWith("/api/mobile/v2/sync/clockevents/post/clockevents"))
            {
                // The posted events are echoed back with server ids 900, 901 and so on, in posting
                // order. That response is where the synchronizer gets each event's id.
                var posted = JArray.Parse(Encoding.UTF8.GetString(request.Body));
                for (var i = 0; i < posted.Count; i++)
                {
                    posted[i]["ClockEventId"] = 900 + i;
                }
                return (200, posted.ToString());
            }
            return (404, "");
        }

        public override void Dispose()
        {
            // The server stops only after the container whose clients call it is disposed.
            base.Dispose();
            Server.Dispose();
        }
    }

    [Collection("App container")]
    public class SynchronizerTests : IClassFixture<ServerAppContainer>
    {
        private readonly ServerAppContainer _app;

        public SynchronizerTests(ServerAppContainer app)
        {
            _app = app;
            // xUnit runs the constructor once per test. Each test therefore signs in employee 301
            // again against the same shared container.
            _app.SignIn(301);
        }

        [Fact]
        public async Task JobsArePulledSinceTheLastSync()
        {
            var changed = await _app.Resolve<ISynchronizer>().SyncJobs();

            Assert.True(changed);
            Assert.Equal("Barn", _app.Resolve<IJobService>().GetJob(77).Name);
            // With no earlier sync, the request carries the default last-sync value, written
            // month/day/year and URL-encoded.
            Assert.Contains(_app.Server.Requests, r => r.PathAndQuery.StartsWith("/api/mobile/v2/job/syncpackage?LastSync=06%2F16%2F2014"));
            // The stored last sync is the package's SyncDate, compared in UTC.
            Assert.Equal(new DateTime(2026, 3, 2, 10, 0, 0), _app.Resolve<ISyncSettingsService>().GetSettings().LastSyncJobs.ToUniversalTime());
        }

        [Fact]
        public async Task AnUnsyncedClockEventIsPostedAndGetsItsServerId()
        {
            var clockEvents = _app.Resolve<IDataAccess<ClockEvent>>();
            clockEvents.Insert(new ClockEvent { EmployeeId = 301, JobId = 77, TaskId = 5, Start = DateTime.UtcNow.AddHours(-1), IsFromThisDevice = true });
            var synchronizer = _app.Resolve<ISynchronizer>();

            var allSynced = await Task.Run(() => synchronizer.SyncClockEvents());

            Assert.True(allSynced);
            var posted = JArray.Parse(Encoding.UTF8.GetString(_app.Server.Requests.Last(r => r.Method == "POST").Body));
            Assert.Equal(77, (int)posted.Single()["JobId"]);
            var stored = clockEvents.Get(x => x.EmployeeId == 301).Single();
            Assert.True(stored.IsSynced);
            // The server's id replaces the local one, and the event is then marked synced.
            Assert.Equal(900, stored.ClockEventId);
            // FirstAsync reads the queue event already published, so this relies on SyncQueueEvent
            // replaying its latest value. An empty queue with QueueCompleted means nothing is left
            // to post.
            var queue = await synchronizer.SyncQueueEvent.FirstAsync();
            Assert.Empty(queue.ClockEvents);
            Assert.Equal(SyncQueueEventType.QueueCompleted, queue.EventType);
        }

        [Fact]
        public async Task APendingStartPositionIsTakenFromTheDeviceBeforeTheClockEventIsPosted()
        {
            _app.Resolve<IDataAccess<ClockEvent>>().Insert(new ClockEvent { EmployeeId = 303, JobId = 77, TaskId = 6, Start = DateTime.UtcNow.AddMinutes(-5), IsFromThisDevice = true, StartPositionPending = true });

            await Task.Run(() => _app.Resolve<ISynchronizer>().SyncClockEvents());

            // location services are off on this device, which is the position's status
            var posted = JArray.Parse(Encoding.UTF8.GetString(_app.Server.Requests.Last(r => r.Method == "POST").Body)).Single(e => (int)e["EmployeeId"] == 303);
            Assert.Equal((int)PositionStatus.NotEnabled, (int)posted["StartPosition"]["PositionStatus"]);
        }

        [Fact]
        public async Task TheBreakOfAClockEventInProgressStaysWhenTheServersCopyIsPulled()
        {
            var clockEvents = _app.Resolve<IDataAccess<ClockEvent>>();
            var breakStart = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
            // Any copy of 950 left by an earlier test is removed first, so exactly one remains
            // after the pull.
            clockEvents.DeleteAll(clockEvents.Get(x => x.ClockEventId == 950).ToList());
            // The local break is still open; the server's copy ends it 15 minutes after it
            // started. The pull must fill that end into the kept break instead of dropping it.
            clockEvents.Insert(new ClockEvent { ClockEventId = 950, EmployeeId = 302, JobId = 77, TaskId = 5, Start = breakStart.AddHours(-1), IsSynced = true,
                Breaks = new List<ClockEventBreak> { new ClockEventBreak { ClockEventBreakId = 960, Start = breakStart, IsSynced = true } } });

            await Task.Run(() => _app.Resolve<ISynchronizer>().SyncClockEventsInProgress());

            var stored = clockEvents.Get(x => x.ClockEventId == 950).Single();
            Assert.Equal(breakStart.AddMinutes(15), Assert.Single(stored.Breaks).End);
        }

        [Fact]
        public async Task ATaskSwitchInProgressKeepsItsPreviousClockEventWhenTheServersCopyIsPulled()
        {
            var clockEvents = _app.Resolve<IDataAccess<ClockEvent>>();
            clockEvents.DeleteAll(clockEvents.Get(x => x.ClockEventId == 950).ToList());
            // The previous-event link and the task-switch flag exist only locally. The server's
            // copy carries neither, and the pull must not clear them.
            clockEvents.Insert(new ClockEvent { ClockEventId = 950, EmployeeId = 302, JobId = 77, TaskId = 5, Start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc), IsSynced = true,
                LocalPreviousClockEventId = 3, IsTaskSwitch = true });

            await Task.Run(() => _app.Resolve<ISynchronizer>().SyncClockEventsInProgress());

            var stored = clockEvents.Get(x => x.ClockEventId == 950).Single();
            Assert.Equal(3, stored.LocalPreviousClockEventId);
            Assert.True(stored.IsTaskSwitch);
        }

        [Fact]
        public async Task TheTimeOfTheLastPushIsKeptForTheSettings()
        {
            var synchronizer = _app.Resolve<ISynchronizer>();
            // Taken before the sync, so the stored push time has to fall between this and the time
            // read afterwards.
            var before = DateTime.UtcNow;

            await Task.Run(() => synchronizer.SyncClockEvents());

            var lastPush = _app.Resolve<IKeyValueStore>().GetDateTime(Common.KeyValueStoreKeys.LastClockEventsPostedDateKey);
            Assert.InRange(lastPush, before, DateTime.UtcNow);
        }
    }
}
