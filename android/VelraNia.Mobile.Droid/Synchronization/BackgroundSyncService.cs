using System;
using Android.App;
using Android.Content;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using Serilog;

namespace VelraNia.Mobile.Droid.Synchronization
{
    [Service]
    public class BackgroundSyncService : IntentService
    {
        [Inject]
        ISynchronizer _synchronizer { get; set; }

        [Inject]
        ILogger _logger { get; set; }

        public BackgroundSyncService()
            : base(nameof(BackgroundSyncService))
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Android creates the service through the parameterless constructor, so dependencies
            // are injected here instead.
            this.InjectProperties();
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // Blocking is acceptable here because OnHandleIntent runs on the IntentService
                // worker thread; a failure arrives as an AggregateException.
                _synchronizer.SyncClockEvents().Wait();
            }
            catch (Exception e)
            {
                _logger.Error(e, "BackgroundSyncService.OnHandleIntent");
            }
        }
    }
}
