using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Autofac;
using Serilog;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.Views;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // The app's container as MainApplication builds it, with test doubles for what only the Android host gives
    public static class UiContainer
    {
        public static IContainer Build(Action<ContainerBuilder> platform)
        {
            var builder = VelraNia.Mobile.Core.ContainerBootstrap.CreateBuilder(new[] { typeof(ViewFactory).Assembly });
            builder.RegisterType<ViewFactory>().As<IViewFactory>();
            builder.RegisterInstance(new PlatformInfo("Android", "1.0", "14", "Pixel", "VelraNia"));
            builder.RegisterInstance(new TestInstallation()).As<PlatformInstallation>();
            builder.RegisterInstance(new LoggerConfiguration().CreateLogger()).As<ILogger>();
            builder.RegisterInstance(new FakeNetworkStatus()).As<INetworkStatus>().AsSelf();
            builder.RegisterInstance(new MemoryKeyValueStore()).As<IKeyValueStore>();
            platform(builder);
            return builder.Build();
        }
    }

    public class TestInstallation : PlatformInstallation
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "velrania-ui-" + Guid.NewGuid().ToString("N"));

        public TestInstallation() => Directory.CreateDirectory(_folder);

        public override IEnumerable<Assembly> PlatformAssemblies => new[] { typeof(ViewFactory).Assembly };
        public override string DatabasePath => _folder;
        public override string OS => "Android";
        public override string AppVersion => "1.0";
        public override string OSVersion => "14";
        public override string DeviceModel => "Pixel";
        public override string AppName => "VelraNia";
    }

    // The settings store the Android shared preferences give
    public class MemoryKeyValueStore : IKeyValueStore
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var v) ? (T)v : defaultValue;

        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0L) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        public decimal GetDecimal(string key, decimal defaultValue = 0) => Get(key, defaultValue);
        public DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime)) => Get(key, defaultValue);
        public T GetObject<T>(string key, T defaultValue = default(T)) => Get(key, defaultValue);
        public void Set(string key, bool value) => _values[key] = value;
        public void Set(string key, int value) => _values[key] = value;
        public void Set(string key, long value) => _values[key] = value;
        public void Set(string key, string value) => _values[key] = value;
        public void Set(string key, float value) => _values[key] = value;
        public void Set(string key, double value) => _values[key] = value;
        public void Set(string key, decimal value) => _values[key] = value;
        public void Set(string key, DateTime value) => _values[key] = value;
        public void SetObject<T>(string key, T value) => _values[key] = value;
        public void Remove(string key) => _values.Remove(key);
        public bool ContainsKey(string key) => _values.ContainsKey(key);
    }

    public class FakeNetworkStatus : INetworkStatus
    {
        public event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

        public bool Reachable { get; set; }

        public bool GetInternetReachability() => Reachable;
    }

    // A view as the fragments are: it reports when it is ready and visible and records what the driver shows
    public abstract class FakeView : IView
    {
        private readonly Subject<IView> _ready = new Subject<IView>();
        private readonly Subject<bool> _visible = new Subject<bool>();

        public List<string> Shown { get; } = new List<string>();

        public IObservable<IView> ViewReady => _ready;

        public IObservable<bool> IsVisible => _visible;

        public void Appear()
        {
            _ready.OnNext(this);
            _visible.OnNext(true);
        }

        public void OnError(string message) => Shown.Add("error:" + message);
    }

    public class FakeSyncView : FakeView, ISyncView
    {
        public Subject<object> SyncNow { get; } = new Subject<object>();

        public IObservable<object> SyncNowButtonPressed => SyncNow;

        public Task SetUnSyncedClockEvents(IEnumerable<ClockEventSyncObject> clockEventList) => Task.CompletedTask;

        public void ShowLoading(string message) => Shown.Add("loading:" + message);

        public void HideLoading(string message) => Shown.Add("done:" + message);

        public void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody) => Shown.Add("error:" + noNetworkHeader);
    }

    public class ViewDriverTests
    {
        [Fact]
        public void SyncViewTellsThatSyncNeedsANetwork()
        {
            var view = new FakeSyncView();
            using var container = UiContainer.Build(b => b.RegisterInstance(view).As<ISyncView>());

            var driver = container.Resolve<ViewDriver<ISyncView>>();
            view.Appear();
            view.SyncNow.OnNext(null);

            Assert.Same(view, driver.View);
            Assert.Contains("error:" + LocalizedStrings.NoNetwork, view.Shown);
        }
    }
}
