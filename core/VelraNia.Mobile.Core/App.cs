/*
 * Holds the app's Autofac lifetime scope and exposes it through a static Instance, so static
 * accessors such as User, Reporting and JobService can resolve services from anywhere. It also
 * tracks foreground and background state in a subject. OnStart and OnResume push Foreground and
 * OnSleep pushes Background, and a subscription made in the constructor copies each value into
 * IsInForeground. When a user is present, OnStart sets the web API user headers, refreshes
 * geofences, then starts clock-event sync without awaiting it. OnTerminating disposes the scope,
 * after which resolving through it fails.
 */
using Autofac;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core
{
    public class App
    {
        private readonly ILifetimeScope _resolver;
        /// <summary>
        /// BehaviorSubject replays its latest value to each new subscriber, so the constructor's
        /// subscription sees Background at once and IsInForeground starts false.
        /// </summary>
        private readonly BehaviorSubject<VisibilityState> _visibilitySubject = new BehaviorSubject<VisibilityState>(VisibilityState.Background);

        public static App Instance { get; private set; }
        public static bool IsInForeground { get; private set; }
        public IObservable<VisibilityState> CurrentVisibility => _visibilitySubject;
        public static bool IsInitialized => Instance != null;
        /// <summary>
        /// These accessors use Instance without a null check, so they throw until a constructor has
        /// run; check IsInitialized first.
        /// </summary>
        public static Domain.Employee User => Instance._resolver.Resolve<IEmployeeService>().User;
        public static IReportingService Reporting => Instance._resolver.Resolve<IReportingService>();
        public static Services.UserFeedback.IFeedbackService FeedbackService => Instance._resolver.Resolve<Services.UserFeedback.IFeedbackService>();
        public static Services.Jobs.IJobService JobService => Instance._resolver.Resolve<Services.Jobs.IJobService>();

        public App(ILifetimeScope resolver)
        {
            _resolver = resolver;
            // Each new App overwrites Instance, so the most recently constructed one wins.
            Instance = this;
            CurrentVisibility.Subscribe((state) =>
            {
                IsInForeground = state == VisibilityState.Foreground;
            });
        }

        /// <summary>
        /// Being async void, callers cannot await this method or catch exceptions raised after its
        /// first await.
        /// </summary>
        public async void OnStart()
        {
            Log.Information("App - OnStart");
            _visibilitySubject.OnNext(VisibilityState.Foreground);
            var config = _resolver.Resolve<Domain.Configuration>();
            Log.Information("Using configuration -> Uri:{0}, Env:{1}", config.Environment.ApiBaseRoute, config.Environment);
            // User resolves IEmployeeService on every access, and the headers are set before the
            // geofence refresh and the sync that follow.
            if (User != null)
            {
                _resolver.Resolve<IWebApi>().RequestHeaders.AddOrReplaceUserHeaders(User.Email, User.Password);
                await _resolver.Resolve<ICSGeofenceService>().RefreshAsync();
                // Runs on the thread pool and is not awaited; PrePostClockEvents completes before
                // SyncClockEventsInProgress is awaited.
                Task.Run(async () =>
                {
                    var synchronizer = _resolver.Resolve<ISynchronizer>();
                    synchronizer.PrePostClockEvents();
                    await synchronizer.SyncClockEventsInProgress();
                }).Ignore();
            }
        }

        public void OnSleep()
        {
            Log.Information("App OnSleep");
            _visibilitySubject.OnNext(VisibilityState.Background);
        }

        public void OnResume()
        {
            Log.Information("App OnResume");
            _visibilitySubject.OnNext(VisibilityState.Foreground);
        }

        public void OnTerminating()
        {
            // Disposing the scope releases the services resolved from it, and later resolves
            // through it throw ObjectDisposedException.
            _resolver?.Dispose();
        }
    }
}
