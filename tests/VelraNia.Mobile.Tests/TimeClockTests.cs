using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using VelraNia.FeatureFlags;
using VelraNia.FeatureFlags.Providers;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // The app's container as the platform builds it: every module of the core, plus what the platform registers itself:
    // the real database on a temporary folder with the generic data access, the configuration, and doubles for the
    // device (key-value store, network, geofences, location, file storage and picker) and the feature flags.
    public class AppContainer : IDisposable
    {
        /// <summary>
        /// A fresh folder per container, so each fixture's database starts empty and is removed on
        /// Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "velrania-app-" + Guid.NewGuid().ToString("N"));

        public AppContainer() : this(null)
        {
        }

        /// <param name="apiBaseRoute">The server the Web API clients call; by default the configuration's own.</param>
        protected AppContainer(string apiBaseRoute)
        {
            Directory.CreateDirectory(_folder);
            // Autofac resolves the last registration of a service. So the registrations below,
            // added after the core modules, are the ones used wherever they overlap.
            var builder = ContainerBootstrap.CreateBuilder(new[] { typeof(TimeClock).Assembly });
            if (apiBaseRoute != null)
            {
                // The embedded configuration is read as text and its default API base address is
                // replaced by the given one. The result is registered as a new loader that takes
                // precedence.
                var json = new StreamReader(typeof(ConfigurationLoader).Assembly.GetManifestResourceStream(ConfigurationLoader.ResourceName)).ReadToEnd();
                var local = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json.Replace("http://127.0.0.1:5080/", apiBaseRoute)));
                builder.RegisterInstance(new ConfigurationLoader(local));
            }
            builder.RegisterInstance(new DatabaseConfiguration(_folder));
            builder.RegisterType<VelraNiaDatabase>().As<IVelraNiaDatabase>().SingleInstance();
            // Generic data access is registered without SingleInstance, so each resolve gets a new
            // one over the single shared database.
            builder.RegisterGeneric(typeof(SharedSQLiteDataAccess<>)).As(typeof(IDataAccess<>));
            // Single instances, so every service sees the same stored values, fences and network
            // state.
            builder.RegisterType<MemoryKeyValueStore>().As<IKeyValueStore>().SingleInstance();
            builder.RegisterType<OnlineNetwork>().As<INetworkStatus>().As<INetworkMonitor>().SingleInstance();
            builder.RegisterType<MemoryGeofences>().As<ICSGeofenceService>().SingleInstance();
            builder.RegisterType<LocationOff>().As<ILocationService>().SingleInstance();
            builder.RegisterType<NoStorage>().As<IStorageManager>().As<IStorageUtils>().SingleInstance();
            builder.RegisterType<NoFileSelector>().As<IFileSelector>().SingleInstance();
            // Logger.None discards every event.
            builder.RegisterInstance<Serilog.ILogger>(Serilog.Core.Logger.None);
            builder.RegisterInstance(new PlatformInfo("Android", "1.0", "14", "Test device", "VelraNia"));
            // All four features are enabled. A feature left unspecified or missing would throw
            // when a module checks it.
            builder.RegisterInstance(new FeatureSetFactory<Features>().GetFeatureSetFromProvider(new JsonFeatureProvider(
                "{ \"InvoiceView\": \"enabled\", \"InvoiceAddEdit\": \"enabled\", \"CustomerRealTimeSync\": \"enabled\", \"EmployeeRealTimeSync\": \"enabled\" }")));
            Container = builder.Build();
        }

        public IContainer Container { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>Stores the employee and signs them in, as the login does.</summary>
        public Employee SignIn(int employeeId)
        {
            var employee = new Employee { EmployeeId = employeeId, CompanyId = 5, FirstName = "Ann", LastName = "Crew", Email = "ann@crew.test", Password = "token", IsActive = true };
            var permission = new EmployeePermission { EmployeeId = employeeId };
            var employees = Resolve<IEmployeeService>();
            // Blocks on the save because SignIn is also called from test constructors, which
            // cannot await.
            employees.SaveEmployeeAsync(employee).Wait();
            employees.SaveEmployeePermission(permission);
            employees.LogInUser(employee, permission);
            return employee;
        }

        /// <summary>
        /// The container is disposed before the folder is deleted, so nothing still holds the
        /// database file.
        /// </summary>
        public virtual void Dispose()
        {
            Container.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// Every value round-trips through JSON strings, as a platform store of strings would.
    /// </summary>
    public class MemoryKeyValueStore : IKeyValueStore
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public bool GetBoolean(string key, bool defaultValue = false) => GetObject(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => GetObject(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0L) => GetObject(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => GetObject(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0f) => GetObject(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => GetObject(key, defaultValue);
        public decimal GetDecimal(string key, decimal defaultValue = 0) => GetObject(key, defaultValue);
        public DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime)) => GetObject(key, defaultValue);
        /// <summary>
        /// A missing key gives the default. A present key is deserialized as T, so reading a
        /// different type than was written depends on Json.NET's conversion.
        /// </summary>
        public T GetObject<T>(string key, T defaultValue = default(T)) => _values.TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;

        public void Set(string key, bool value) => SetObject(key, value);
        public void Set(string key, int value) => SetObject(key, value);
        public void Set(string key, long value) => SetObject(key, value);
        public void Set(string key, string value) => SetObject(key, value);
        public void Set(string key, float value) => SetObject(key, value);
        public void Set(string key, double value) => SetObject(key, value);
        public void Set(string key, decimal value) => SetObject(key, value);
        public void Set(string key, DateTime value) => SetObject(key, value);
        /// <summary>
        /// Overwrites any earlier value stored under the key.
        /// </summary>
        public void SetObject<T>(string key, T value) => _values[key] = JsonConvert.SerializeObject(value);

        public void Remove(string key) => _values.Remove(key);
        public bool ContainsKey(string key) => _values.ContainsKey(key);
    }

    // The device's geofences, kept in memory
    public class MemoryGeofences : ICSGeofenceService
    {
        /// <summary>
        /// Keyed by identifier, so adding a fence with an existing identifier replaces it.
        /// </summary>
        private readonly Dictionary<string, GeofenceModel> _fences = new Dictionary<string, GeofenceModel>();

        public bool IsInitialized => true;
        public event GeofenceBoundsCrossedEventHandler OnBoundsCrossed;
        public event GeofenceErrorEventHandler OnErrorOccurred;

        public Task<bool> StartServices() => Task.FromResult(true);
        public Task<bool> ShutdownServices() => Task.FromResult(true);
        public Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel options) => AddGeofencesAsync(new[] { options });
        public Task<CSGeofenceActionStatus> RefreshAsync() => Done(ActionType.Refresh);
        public Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync() => RemoveGeofencesAsync(_fences.Keys.ToArray());
        public Task<IEnumerable<GeofenceModel>> GetCurrentGeofences() => Task.FromResult<IEnumerable<GeofenceModel>>(_fences.Values.ToList());

        public Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> options)
        {
            foreach (var fence in options)
                _fences[fence.Identifier] = fence;
            return Done(ActionType.Create);
        }

        public Task<CSGeofenceActionStatus> RemoveGeofencesAsync(params string[] key)
        {
            foreach (var k in key)
                _fences.Remove(k);
            return Done(ActionType.Remove);
        }

        private static Task<CSGeofenceActionStatus> Done(ActionType type) => Task.FromResult(new CSGeofenceActionStatus(false, null, type));
    }

    // A device whose location services are off
    public class LocationOff : ILocationService
    {
        /// <summary>
        /// Permitted but switched off. Lookups return the not-enabled location at once, and that
        /// status is what the clock events record.
        /// </summary>
        public bool CurrentlyEnabled => false;
        public bool Permitted => true;
        /// <summary>
        /// Emits false once and completes; Locations completes without emitting anything.
        /// </summary>
        public IObservable<bool> Enabled => Observable.Return(false);
        public IObservable<GpsTrakLocation> Locations => Observable.Empty<GpsTrakLocation>();
        public Task<GpsTrakLocation> GetPresentLocation(int timeoutInSeconds = 30) => Task.FromResult(GpsTrakLocation.NotEnabled);
        public Task<GpsTrakLocation> GetLastLocation() => Task.FromResult(GpsTrakLocation.NotEnabled);
    }

    // No cloud storage: nothing here uploads or reads files
    public class NoStorage : IStorageManager, IStorageUtils
    {
        public Task DeleteFileAsync(string blobName) => throw new NotSupportedException();
        public Task DeleteFilesAsync(List<string> blobNameList) => throw new NotSupportedException();
        public Task<CloudBlockBlob> DownloadBlobAsync(string blobName) => throw new NotSupportedException();
        public CloudBlockBlob GetBlockBlob(string blobName) => throw new NotSupportedException();
        public Task<MemoryStream> DownloadFileAsync(string remoteUrl) => throw new NotSupportedException();
        public string GetBlobSAS(string blobName, string fileName = null) => throw new NotSupportedException();
        public byte[] GetBytesFromStream(Stream source) => throw new NotSupportedException();
        public Task<CloudBlockBlob> UploadBlobAsync(byte[] blobBytes, string blobName, string contentType) => throw new NotSupportedException();
        public Task<AttachmentCreationResult> UploadBlobAsync(AttachmentSource source) => throw new NotSupportedException();
        public FileDescription GetFileInfo(string filePath) => throw new NotSupportedException();
        public byte[] GetFile(string fullFilePath) => throw new NotSupportedException();
        public ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageData, FileContentType originalFileType) => throw new NotSupportedException();
        public ResizeAndThumbnailResult ResizeAndThumbnail(string filePath, FileContentType originalFileType) => throw new NotSupportedException();
    }

    // No file picker: nothing here selects or opens files
    public class NoFileSelector : IFileSelector
    {
        public Task<FileSelectionResult> SelectFileAsync() => throw new NotSupportedException();
        public void OpenFile(FileSource fileSource) => throw new NotSupportedException();
    }

    /// <summary>
    /// Always online on Wi-Fi. Each subscriber gets this one status and then completion.
    /// </summary>
    public class OnlineNetwork : INetworkStatus, INetworkMonitor
    {
        public event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

        public bool GetInternetReachability() => true;

        public NetworkStatus CurrentStatus { get; } = new NetworkStatus(true, NetworkStatus.Type.Wifi);

        public IDisposable Subscribe(IObserver<NetworkStatus> observer) => Observable.Return(CurrentStatus).Subscribe(observer);
    }

    /// <summary>
    /// xUnit runs test classes in the same collection one after another, never in parallel.
    /// </summary>
    [CollectionDefinition("App container")]
    public class AppContainerCollection
    {
        // The service injector resolves from the container built last, so the tests that build one run one at a time.
    }

    [Collection("App container")]
    public class TimeClockTests : IClassFixture<AppContainer>
    {
        private readonly AppContainer _app;

        public TimeClockTests(AppContainer app)
        {
            _app = app;
        }

        [Fact]
        public async Task ClockInBreakSwitchAndClockOutAreStored()
        {
            // Every test in this class shares one container and database, so each uses its own
            // employee, job and task ids.
            var employee = _app.SignIn(201);
            var job = new Job { JobId = 31, Name = "Roof", JobNumber = "J-31", IsActive = true };
            var framing = new TaskCode { TaskId = 41, Name = "Framing", Code = "FR", IsActive = true };
            var shingles = new TaskCode { TaskId = 42, Name = "Shingles", Code = "SH", IsActive = true };
            _app.Resolve<IJobService>().SaveJob(job);
            _app.Resolve<ITaskService>().SaveTask(framing);
            _app.Resolve<ITaskService>().SaveTask(shingles);
            var timeClock = _app.Resolve<ITimeClock>();
            await timeClock.ReloadAsync(ContextEventType.Login);

            await timeClock.ClockIn(employee.EmployeeId, job, framing, ClockEvent.EventTypeMobile, "ridge first");
            Assert.IsType<ClockedInState>(timeClock[employee.EmployeeId]);
            await timeClock.StartBreak((ClockedInState)timeClock[employee.EmployeeId]);
            Assert.IsType<OnBreakState>(timeClock[employee.EmployeeId]);
            await timeClock.EndBreak((OnBreakState)timeClock[employee.EmployeeId]);
            // Clocking in on another task while clocked in is a task switch. The first event ends,
            // and the new one links back through LocalPreviousClockEventId.
            await timeClock.ClockIn(employee.EmployeeId, job, shingles, ClockEvent.EventTypeMobile);
            var switched = (ClockedInState)timeClock[employee.EmployeeId];
            Assert.True(switched.Switched);
            await timeClock.ClockOut(switched);

            Assert.IsType<ClockedOutState>(timeClock[employee.EmployeeId]);
            // Ordered by LocalId so the framing event comes before the shingles event.
            var stored = _app.Resolve<IDataAccess<ClockEvent>>().Get(x => x.EmployeeId == employee.EmployeeId).OrderBy(x => x.LocalId).ToList();
            Assert.Equal(new[] { 41, 42 }, stored.Select(x => x.TaskId));
            Assert.All(stored, x => Assert.True(x.End.HasValue && !x.IsSynced));
            Assert.Equal("ridge first", stored[0].Notes);
            Assert.NotNull(Assert.Single(stored[0].Breaks).End);
            Assert.True(stored[1].IsTaskSwitch);
            Assert.Equal(stored[0].LocalId, stored[1].LocalPreviousClockEventId);
        }

        /// <summary>
        /// Records whether the handler asked for tracking, and lets the test push positions as if
        /// the tracker posted them.
        /// </summary>
        private class GpsTrak : Services.GpsTrak.IGpsTrakService
        {
            public System.Reactive.Subjects.Subject<GpsTrakLocation> PostedPositions { get; } = new System.Reactive.Subjects.Subject<GpsTrakLocation>();

            public bool ShouldBeTracking { get; set; }
        }

        [Fact]
        public async Task GpsTrakTracksAMobileClockInAndBindsItsPositions()
        {
            var employee = _app.SignIn(202);
            var permission = new EmployeePermission { EmployeeId = employee.EmployeeId, LocationInBackground = true };
            _app.Resolve<IEmployeeService>().SaveEmployeePermission(permission);
            _app.Resolve<IEmployeeService>().LogInUser(employee, permission);
            var job = new Job { JobId = 32, Name = "Deck", JobNumber = "J-32", IsActive = true };
            var task = new TaskCode { TaskId = 43, Name = "Joists", Code = "JO", IsActive = true };
            _app.Resolve<IJobService>().SaveJob(job);
            _app.Resolve<ITaskService>().SaveTask(task);
            var timeClock = _app.Resolve<ITimeClock>();
            await timeClock.ReloadAsync(ContextEventType.Login);
            var gpsTrak = new GpsTrak();
            // Created by hand with the double so its effects can be observed. OnInitialize
            // attaches it to the time clock and the container.
            new Core.Handlers.GpsTrakHandler(timeClock, gpsTrak, _app.Resolve<IEmployeeService>(), Serilog.Core.Logger.None, _app.Resolve<IReportingService>())
                .OnInitialize(_app.Container);

            await timeClock.ClockIn(employee.EmployeeId, job, task, ClockEvent.EventTypeMobile);
            // The handler reacts asynchronously, so this polls up to 60 times at 50 ms, about 3 s,
            // before asserting.
            for (var i = 0; i < 60 && !gpsTrak.ShouldBeTracking; i++) await Task.Delay(50);
            // Pushed only once tracking has started, so the position is bound to the open clock
            // event.
            gpsTrak.PostedPositions.OnNext(new GpsTrakLocation(45.5, -122.6, 8, DateTime.UtcNow, false));

            Assert.True(gpsTrak.ShouldBeTracking);
            ClockEvent stored = null;
            // Positions are also stored asynchronously. The loop stops once the stored event has a
            // location, or after about 3 s.
            for (var i = 0; i < 60 && !(stored?.Locations?.Count > 0); i++)
            {
                await Task.Delay(50);
                stored = _app.Resolve<IDataAccess<ClockEvent>>().Get(x => x.EmployeeId == employee.EmployeeId).Single();
            }
            Assert.Equal(45.5, Assert.Single(stored.Locations).Latitude);
        }

        private class ClockScreen
        {
            /// <summary>
            /// Filled by ServiceInjector from the container built last.
            /// </summary>
            [Inject]
            public ITimeClock TimeClock { get; set; }
        }

        [Fact]
        public void TheServiceInjectorFillsInjectPropertiesFromTheContainer()
        {
            var screen = new ClockScreen();

            // The result matches the fixture's instance only while this class's container is the
            // one built last. The shared collection ensures that by running these classes one at a
            // time.
            ServiceInjector.InjectProperties(screen);

            Assert.Same(_app.Resolve<ITimeClock>(), screen.TimeClock);
        }

        private class BootTask
        {
            public ITimeClock Received;

            /// <summary>
            /// Inject methods may be private; the parameter is resolved from the container.
            /// </summary>
            [Inject]
            private void Update(ITimeClock timeClock) => Received = timeClock;
        }

        [Fact]
        public void TheServiceInjectorCallsInjectMethodsWithServicesFromTheContainer()
        {
            var task = new BootTask();

            task.InjectMethod();

            Assert.Same(_app.Resolve<ITimeClock>(), task.Received);
        }
    }
}
