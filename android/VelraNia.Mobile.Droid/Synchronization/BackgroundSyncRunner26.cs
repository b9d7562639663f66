using System;
using System.Threading.Tasks;
using Android.Content;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.System;
using Serilog;

namespace VelraNia.Mobile.Droid.Synchronization
{
    /// <summary>
    /// Sends the clock events waiting, on Android 8 and later: background services can no longer be
    /// started there, so the sync runs in the app's own process.
    /// </summary>
    public class BackgroundSyncRunner26 : IBackgroundTask
    {
        [Inject]
        ISynchronizer _synchronizer { get; set; }

        [Inject]
        ILogger _logger { get; set; }

        private readonly Func<Context> _getContext;

        public BackgroundSyncRunner26(Func<Context> getContext)
        {
            _getContext = getContext;
        }

        public Task OnExecuting()
        {
            // Properties are injected lazily on the first run, because the constructor only
            // receives the context.
            if (_synchronizer == null)
            {
                this.InjectProperties();
            }

            // The sync runs on a thread-pool thread. Failures are logged, not rethrown, so the
            // returned task always completes normally.
            return Task.Run(async () =>
            {
                try
                {
                    await _synchronizer.SyncClockEvents();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "BackgroundSyncRunner26.OnExecuting");
                }
            });
        }
    }
}
