namespace VelraNia.Mobile.Droid.GpsTrak
{
    using System;
    using System.Reactive.Linq;
    using Android.App;
    using Android.Content;
    using Android.Runtime;
    using Autofac;
    using VelraNia.Mobile.Droid.Services.Locations;
    using VelraNia.Mobile.Services;
    using VelraNia.Mobile.Services.GpsTrak;
    using Serilog;

    [Service]
    public class GpsTrakBackgroundService : Service
    {
        // ReSharper disable twice ArrangeTypeMemberModifiers
        [Inject]
        IGpsTrakService _gpsTrakService { get; set; }

        [Inject]
        IReportingService _reportingService { get; set; }

        [Inject]
        ILogger _logger { get; set; }

        [Inject]
        ILifetimeScope _lifetimeScope { get; set; }

        public const string GpsTrakReceiveAction = "com.phonegap.velrania.GPSTRAK_RECEIVE";
        private static readonly TimeSpan SampleInterval = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Static so that one timer and one running flag are shared by every instance Android
        /// creates of this service.
        /// </summary>
        private static IDisposable _intervalSubscription;

        private static bool _isRunning;

        /// <summary>
        /// _isRunning skips repeated StartService calls. OnStartCommand also sets it, so a system
        /// restart of the sticky service is counted as running.
        /// </summary>
        public static void Start(Context context)
        {
            if (!_isRunning)
            {
                var serviceToStart = new Intent(context, typeof(GpsTrakBackgroundService));
                context.StartService(serviceToStart);
                _isRunning = true;
            }
        }

        public static void Stop(Context context)
        {
            if (_isRunning)
            {
                var serviceToStop = new Intent(context, typeof(GpsTrakBackgroundService));
                context.StopService(serviceToStop);
                _isRunning = false;
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // MUST do this because embedded callbacks in Android won't follow the normal Xamarin method of getting resources initialized
            this.InjectProperties();
        }

        /// <summary>
        /// Started-only service. Returning null means clients cannot bind to it.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Keeps a single timer when OnStartCommand runs again for repeated start requests.
            if (_intervalSubscription == null)
            {
                // Interval's first tick comes one full period after subscribing, so the first
                // sample is taken 15 minutes after start.
                _intervalSubscription = Observable.Interval(SampleInterval).Subscribe(l =>
                {
                    this.OnTimerFired();
                });
            }

            _isRunning = true;
            // Sticky asks Android to recreate the service after it is killed. The intent may then
            // be null, which this method never reads.
            return StartCommandResult.Sticky;
        }


        public override void OnDestroy()
        {
            _isRunning = false;
            _intervalSubscription?.Dispose();
            _intervalSubscription = null;

            base.OnDestroy();
        }

        private async void OnTimerFired()
        {
            try
            {
                // Each sample resolves the accumulator in its own scope, so its dependencies are
                // released once the position is posted.
                using (var scope = _lifetimeScope.BeginLifetimeScope())
                {
                    var locationAccumulator = scope.Resolve<ILocationAccumulator>();
                    var result = await locationAccumulator.GetLocation(30);

                    _gpsTrakService.PostedPositions.OnNext(result);
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e, "GpsTrak.OnTimerFired");
                _logger.Error(e, "GpsTrak.OnTimerFired");
            }
        }
    }
}
