using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.AttributeFilters;
using VelraNia.Mobile.Domain.ApplicationMessages;
using Serilog;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Notifications;
using VelraNia.Mobile.Services.System;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Core.Handlers
{
    /// <summary>
    /// Reacts to sync events, server push notifications, returns to the foreground and time clock
    /// context changes, either by reloading the time clock or by starting the background sync task.
    /// </summary>
    public class PostStateChangedHandler : ApplicationHandler
    {
        /// <summary>
        /// Set when a push-driven sync reports only a partial update. Cleared only after a sync
        /// completes on a foreground event with a network connection.
        /// </summary>
        private bool _needsSyncOnWakeUp;

        private readonly ISynchronizer _sync;
        private readonly IBackgroundTask _bgSync;
        private readonly ILogger _logger;
        private readonly ITimeClock _timeClock;
        private readonly IReportingService _reportingService;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IDataAccess<ClockEvent> _ceDataAccess;

        public PostStateChangedHandler(ISynchronizer sync, 
            [KeyFilter("sync")] IBackgroundTask syncBgTask, 
            ILogger logger,
            ITimeClock timeClock,
            IReportingService reporting, 
            INetworkMonitor networkMonitor, 
            IDataAccess<ClockEvent> ceDataAccess)
        {
            _sync = sync;
            _bgSync = syncBgTask;
            _logger = logger;
            _timeClock = timeClock;
            _reportingService = reporting;
            _networkMonitor = networkMonitor;
            _ceDataAccess = ceDataAccess;

            // The async handler catches everything itself, because the event raiser never awaits
            // it.
            _sync.ClockEventStateSynced += async (s, e) =>
            {
                // We hear about sync state changes that we were not the source of
                // locally this could be the foreground app or another app
                try
                {
                    await _timeClock.ReloadAsync(ContextEventType.Synced);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "PostStateChangedHandler.ClockEventStateSynced");
                    _reportingService.HandledException(ex);
                }
            };
        }

        public override void OnInitialize(IComponentContext context)
        {
            // subscribe to event notifications 
            var app = context.Resolve<App>();
            var messageDispatcher = context.Resolve<ApplicationMessageDispatcher>();
            var timeClock = context.Resolve<ITimeClock>();

            // Respond to visibility changes
            app.CurrentVisibility
                .Where(x =>x == VisibilityState.Foreground)
                .Subscribe(OnVisibilityChanged);

            // Respond to firebase push notifications
            // We are relying on the timeClock to publish time clock states
            // as drive by incoming non-user actions
            messageDispatcher.OfType<ApplicationNotificationMessage>().Subscribe(OnServerNotification);

            // We are listening to the time clock context for 
            // all user actions in the app. Throttle allows for multiple 
            // state changes like break then  louch or vice versa before
            // poking the sync queue.
            timeClock.ContextEvent.Throttle(TimeSpan.FromSeconds(.5)).Subscribe(OnTimeClockContextChanged);


            // Respond to user submitting a request
            messageDispatcher.OfType<ClockEventsPostedMessage>().Subscribe(
                msg =>
                {
                    // A partial post leaves the time clock as it is. Only a complete post triggers
                    // a reload.
                    if (msg.AllClockEventsPosted)
                    {
                        // Run reload in a different thread to prevent database errors
                        Task.Run(async () =>
                        {
                            await _timeClock.ReloadAsync(ContextEventType.ClockEventPosted);
                        });
                    }
                });
        }


        /// <summary>
        /// Nothing awaits this method, so every exception must be caught inside it.
        /// </summary>
        private async void OnServerNotification(ApplicationNotificationMessage message)
        {
            try
            {
                _logger.Information("SyncHandler.OnServerNotification - Notification received.");

                var push = message.Notification;
                // Changes made by this time clock are already reflected locally, so a sync would
                // be redundant.
                if (push.TimeClockIdentifier == _timeClock.Identifyer)
                {
                    _logger.Information("SyncHandler.OnServerNotification - Notification came from this time clock.");
                    return;
                }

                var isFullyUpdated = await push.OnPerformSync();
                // A partial update defers the rest of the work to the next time the app comes to
                // the foreground.
                _needsSyncOnWakeUp = isFullyUpdated == false;

                // The reload runs even after a partial update, so whatever did arrive is
                // published.
                await _timeClock.ReloadAsync(ContextEventType.NotificationSynced);

                if (isFullyUpdated)
                    _logger.Information("SyncHandler.OnServerNotification - App fully updated.");
                else
                    _logger.Information("SyncHandler.OnServerNotification - App partially updated.");
            }
            catch (Exception e)
            {
                _logger.Error(e, "SyncHandler.OnServerNotification");
                _reportingService.HandledException(e, nameof(OnServerNotification));
            }
        }


        private async void OnVisibilityChanged(VisibilityState state)
        {
            if (_needsSyncOnWakeUp)
            {
                try
                {
                    // Without a connection the flag stays set, so the next foreground event tries
                    // again.
                    if (_networkMonitor.CurrentStatus.HasConnection)
                    {
                       await _sync.SyncClockEventsInProgress();
                       _needsSyncOnWakeUp = false;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "SyncHandler.OnVisibilityChaned");
                    _reportingService.HandledException(e);
                }
            }
        }


        private void OnTimeClockContextChanged(ContextEventPackage contextEvent)
        {
            try
            {
                _logger.Information("SyncHandler.OnTimeClockContextChanged - Responding to context changes and syncing from queue");

                // I'm not certain why this is going through teh sync queue and if that should
                // only happen for a post sync or if it should happen for anything that changes 
                // the state of the timeClock
                var postedEvents = _ceDataAccess.Get(ce => ce.IsSynced == false);
                // The background task is started only when at least one clock event is unsynced. A
                // null or empty result means there is nothing to post.
                if (postedEvents.IsNullOrEmpty())
                {
                    // Nothing to post
                    _logger.Information("SyncHandler.OnTimeClockContextChanged - No time to sync");
                    return;
                }

                _bgSync.OnExecuting();
            }
            catch (Exception e)
            {
                _logger.Error(e, "PostStateChangedHandler.OnTimeClockContextChanged");
                _reportingService.HandledException(e);
            }
        } 
    }
}
