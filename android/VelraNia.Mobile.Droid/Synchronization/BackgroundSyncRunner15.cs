using System;
using System.Threading.Tasks;
using Android.Content;
using VelraNia.Mobile.Services.System;

namespace VelraNia.Mobile.Droid.Synchronization
{
    /// <summary>
    /// Sends the clock events waiting, before Android 8: the sync runs in <see cref="BackgroundSyncService"/>.
    /// </summary>
    public class BackgroundSyncRunner15 : IBackgroundTask
    {
        private readonly Func<Context> _getContext;

        public BackgroundSyncRunner15(Func<Context> getContext)
        {
            _getContext = getContext;
        }

        public Task OnExecuting()
        {
            var context = _getContext();
            // The returned task completes as soon as the service is started; the sync itself runs
            // later on the service's worker thread.
            context.StartService(new Intent(context, typeof(BackgroundSyncService)));
            return Task.CompletedTask;
        }
    }
}
