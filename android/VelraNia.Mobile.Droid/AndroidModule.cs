/*
 * Builds the Autofac container setup for the Android app. It pulls in the shared and handler
 * modules, creates the global Serilog logger, and binds platform interfaces to Android
 * implementations. It chooses alarm and background-sync implementations by the device's API level,
 * then adds the feature modules and view fragments. Long-lived services such as location,
 * geofencing, networking and reminders are singletons, and several are built eagerly when the
 * container is built. Fragments are created fresh on each resolve and are not disposed by the
 * container.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Autofac;
using VelraNia.Locale;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Common.Attachments;
using VelraNia.Mobile.Droid.Features.Comments;
using VelraNia.Mobile.Droid.Features.CrewClock;
using VelraNia.Mobile.Droid.Features.Invoices;
using VelraNia.Mobile.Droid.Features.JobAndCustomerSearch;
using VelraNia.Mobile.Droid.Features.Notifications;
using VelraNia.Mobile.Droid.Features.Quotes;
using VelraNia.Mobile.Droid.Features.Reminders;
using VelraNia.Mobile.Droid.Features.SignInPrompt;
using VelraNia.Mobile.Droid.Features.Support;
using VelraNia.Mobile.Droid.Features.SyncView;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Features.TimeTracking.ClockInView;
using VelraNia.Mobile.Droid.Features.TimeTracking.Help;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAndTask;
using VelraNia.Mobile.Droid.Features.TimeTracking.Notes;
using VelraNia.Mobile.Droid.Features.TimeTracking.NetworkLocationOff;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes;
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock;
using VelraNia.Mobile.Droid.Features.TimeTracking.TimeContainer;
using VelraNia.Mobile.Droid.GpsTrak;
using VelraNia.Mobile.Droid.Handlers;
using VelraNia.Mobile.Droid.Implementations;
using VelraNia.Mobile.Droid.Services.Locations;
using VelraNia.Mobile.Droid.Services;
using VelraNia.Mobile.Droid.Services.Notifications;
using VelraNia.Mobile.Droid.Services.ReminderNotifications;
using VelraNia.Mobile.Droid.Services.RemoteMessaging;
using VelraNia.Mobile.Droid.Services.Support;
using VelraNia.Mobile.Droid.Synchronization;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.GpsTrak;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Notifications;
using VelraNia.Mobile.Services.Permissions;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.Services.Support;
using VelraNia.Mobile.Services.System;
using VelraNia.Mobile.Services.TimeTampering;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Drivers;
using VelraNia.Mobile.UI.Navigation;
using VelraNia.Mobile.UI.SignInPrompt;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;
using Plugin.CurrentActivity;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using IPermissionDetailsView = VelraNia.Mobile.UI.TimeTracking.Permissions.IPermissionDetailsView;
using PermissionService = VelraNia.Mobile.Droid.Implementations.PermissionService;
using RemoteMessaging = VelraNia.Mobile.Droid.Services.RemoteMessaging.RemoteMessaging;
using CommunicationModule = VelraNia.Mobile.Droid.Comments.CommunicationModule;

namespace VelraNia.Mobile.Droid
{
    public class AndroidModule : Module
    {
        /// <summary>
        /// Only adds registrations; nothing here is built until the container is built or a service
        /// is resolved, except the logger and the file-selector callbacks created inline.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // By default Autofac lets the last registration of a service win, so any service the
            // shared module also registers is overridden by a registration further down here.
            builder.RegisterModule<SharedServiceModule>();
            builder.RegisterModule<AndroidHandlerModule>();
            // One callbacks object is shared by every FileSelector created below, because the
            // instance is registered rather than a factory.
            builder.RegisterInstance(new FileSelectorCallbacks()).As<FileSelectorCallbacks>();

            // The log file lives under the app's documents folder, for example something like
            // ".../files/log.csl" on a device.
            var specialFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var path = System.IO.Path.Combine(specialFolder, "log.csl");

            // Assigning the static Log.Logger is a side effect of loading this module, so code
            // that logs through the static logger before Load runs does not use this
            // configuration. The file sink rolls daily and also starts a new file after 500 bytes,
            // keeping at most five files, so older entries are deleted once a sixth file would be
            // created. Only Information and higher reach the file, while the Android log sink gets
            // every level the logger passes.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(
                    path: path,
                    restrictedToMinimumLevel: LogEventLevel.Information,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 5,
                    fileSizeLimitBytes: 500,
                    rollOnFileSizeLimit: true)
                .WriteTo.AndroidLog(outputTemplate: "[{Level}] {Message:l}{NewLine:l}{Exception:l}")
                .Enrich.WithProperty("SourceContext", "VelraNia")
                .CreateLogger();

            // The same logger object is handed to every component that asks for ILogger.
            builder.RegisterInstance(Log.Logger).As<ILogger>();

            // Registered per dependency, so each resolve returns the activity that is current at
            // that moment, or the application context when no activity is current.
            builder.Register(ctx => CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context).As<Context>();
            // Unlike the Context registration, this has no fallback and depends on an activity
            // being current when it is resolved.
            builder.Register(ctx => CrossCurrentActivity.Current.Activity).As<Android.App.Activity>();
            builder.Register(ctx => MainApplication.Instance).As<Android.App.Application>();

            builder.Register(ctx => new GpsTrakInitializer()).As<IGpsTrakInitializer>();
            // The singleton receives one initializer resolved at its creation, even though the
            // initializer registration itself is per dependency.
            builder.Register(ctx =>
            {
                var initializer = ctx.Resolve<IGpsTrakInitializer>();
                return new GpsTrakService(initializer);
            }).As<IGpsTrakService>()
                .SingleInstance();

            // Receives the lifetime scope so it can resolve further services itself after
            // construction.
            builder.Register(ctx =>
            {
                var lifetimeScope = ctx.Resolve<ILifetimeScope>();
                return new LocationService(lifetimeScope);
            }).As<VelraNia.Mobile.Services.Native.ILocationService>().SingleInstance();

            builder.Register(ctx =>
            {
                var reporting = ctx.Resolve<IReportingService>();
                return new AudioService(reporting);
            }).As<IAudioService>();

            // The user is passed as a factory, so the geofence service reads the current user when
            // it needs it rather than fixing the user at creation.
            builder.Register(ctx =>
            {
                var geofenceStorage = ctx.Resolve<IDataAccess<Domain.Geofence>>();
                var reporting = ctx.Resolve<IReportingService>();
                var logger = ctx.Resolve<ILogger>();
                var getUser = ctx.Resolve<Func<Domain.Authentication.User>>();

                return new CSGeofenceService(geofenceStorage, reporting, logger, getUser);
            }).As<ICSGeofenceService>().SingleInstance();

            builder.Register(ctx =>
            {
                var callbacks = ctx.Resolve<FileSelectorCallbacks>();
                var webApi = ctx.Resolve<WebApi.IWebApi>();
                return new FileSelector(callbacks, webApi);
            }).As<IFileSelector>();

            builder.Register(ctx => new Geocoder()).As<IGeocoder>();

            builder.Register(ctx => new NotificationService()).As<INotificationService>();

            // AutoActivate constructs this singleton as soon as the container is built, without
            // any consumer resolving it.
            builder.Register(ctx => new NotificationChannelService())
                .As<INotificationChannelService>()
                .SingleInstance()
                .AutoActivate();

            // INotificationRegistration is taken as a Func so it is resolved only when
            // RemoteMessaging calls it. AutoActivate builds one instance at container build; since
            // this is not SingleInstance, each later resolve of RemoteMessaging or
            // INotificationRegistry creates another instance.
            builder.Register(ctx =>
                {
                    var reports = ctx.Resolve<IReportingService>();
                    var logger = ctx.Resolve<ILogger>();
                    var getService = ctx.Resolve<Func<INotificationRegistration>>();
                    var networkStatus = ctx.Resolve<INetworkStatus>();
                    return new RemoteMessaging(reports, logger, getService, networkStatus);
                }).AsSelf()
                .As<INotificationRegistry>()
                .AutoActivate();

            builder.Register(ctx => new AndroidNetworkMonitor())
                .As<INetworkMonitor>()
                .SingleInstance()
                .AutoActivate();

            // Because the monitor is a singleton, this single NetworkStatus wraps the same
            // auto-activated monitor that any other INetworkMonitor consumer gets.
            builder.Register(ctx =>
            {
                var monitor = ctx.Resolve<INetworkMonitor>();
                return new NetworkStatus(monitor);
            }).SingleInstance().As<INetworkStatus>();

            builder.Register(ctx => new AndroidSystemService())
                .As<ISystemService>()
                .SingleInstance()
                .AutoActivate();

            // Implementations
            builder.Register(ctx => new StorageUtils()).As<IStorageUtils>();
            builder.Register(ctx => new NavigationService()).As<INavigationService>();
            builder.Register(ctx => new DialogsFactory()).As<IDialogsFactory>();
            // Combines the singleton location service with the GPS track consumer; as a singleton
            // it keeps that pairing for the container's lifetime.
            builder.Register(ctx =>
            {
                var location = ctx.Resolve<VelraNia.Mobile.Services.Native.ILocationService>();
                var gpsTrak = ctx.Resolve<IGpsTrakLocationConsumer>();
                return new LocationAccumulator(location, gpsTrak);
            }).As<ILocationAccumulator>().SingleInstance();

            // The Context is resolved once, when this singleton is created, so it keeps whichever
            // activity or application context was current at that time.
            builder.Register(ctx =>
            {
                var logger = ctx.Resolve<ILogger>();
                var store = ctx.Resolve<IKeyValueStore>();
                var context = ctx.Resolve<Context>();

                return new AndroidTimeChangedService(logger, store, context);
            }).As<TimeChangedService>().SingleInstance();

            // Takes Func<Context> so each use can get the current context instead of one captured
            // at construction. IAlarmManager is resolved here at creation, which picks up
            // whichever API-level implementation was registered below; registration order does not
            // matter because resolution happens later.
            builder.Register(ctx =>
            {
                var getContext = ctx.Resolve<Func<Context>>();
                var reports = ctx.Resolve<IReportingService>();
                var clock = ctx.Resolve<ITimeClock>();
                var getUser = ctx.Resolve<Func<Domain.Authentication.User>>();
                var alarmManager = ctx.Resolve<IAlarmManager>();
                var config = ctx.Resolve<Domain.Configuration>();
                var logger = ctx.Resolve<ILogger>();
                return new ReminderScheduler(getContext, reports, clock, getUser, alarmManager, config, logger);
            }).As<IReminderSchedulingService>().SingleInstance();


            builder.Register(ctx =>
            {
                var getContext = ctx.Resolve<Func<Context>>();
                var configuration = ctx.Resolve<Domain.Configuration>();
                return new SupportService(getContext, configuration);
            }).As<ISupportService>();

            // Sub views
            builder.Register(ctx => new SupportIndexFragment()).As<ISupportIndexView>().ExternallyOwned();
            builder.Register(ctx => new Features.Settings.LanguageSettingsFragment()).As<UI.Settings.Language.ILanguageSettingsView>().ExternallyOwned();
            // Each resolve builds a new driver with its own new support fragment, since the view
            // registration is per dependency.
            builder.Register(ctx => new SupportIndexViewDriver(
                    ctx.Resolve<ISupportIndexView>(),
                    ctx.Resolve<ISupportService>(),
                    ctx.Resolve<ISystemClockService>(),
                    ctx.Resolve<IReportingService>(),
                    ctx.Resolve<Domain.Configuration>())
            ).As<ViewDriver<ISupportIndexView>>().ExternallyOwned();


            // Given the lifetime scope so it can resolve views and drivers on demand while
            // navigating.
            builder.Register(ctx =>
            {
                var lifetimeScope = ctx.Resolve<ILifetimeScope>();
                return new AndroidNavigationService(lifetimeScope);
            }).As<IAppNavigationService>();


            builder.Register(ctx => new PermissionService()).As<IPermissionService>().SingleInstance();
            // ExternallyOwned means the container never disposes these fragments, and each resolve
            // gives a new one.
            builder.Register(ctx => new PermissionDetailsIndexFragment()).As<IPermissionDetailsView>().ExternallyOwned();
            builder.Register(ctx => new SignInPromptFragment()).As<ISignInPromptView>().ExternallyOwned();
            builder.Register(ctx => new NotesEditFragment()).As<INotesView>().ExternallyOwned();
            builder.Register(ctx => new NetworkLocationOffFragment()).As<INetworkLocationOffView>().ExternallyOwned();

            builder.Register(ctx => new SyncViewFragment()).As<ISyncView>().ExternallyOwned();

            // An API level above 22 means 23 or newer, which gets AlarmManager23. For example, a
            // device on API 22 falls to the else branch and gets AlarmManager15.
            if ((int)Build.VERSION.SdkInt > 22)
            {
                builder.Register(ctx =>
                {
                    var getContext = ctx.Resolve<Func<Context>>();
                    return new AlarmManager23(getContext);
                }).As<IAlarmManager>();
            }
            else
            {
                builder.Register(ctx =>
                {
                    var getContext = ctx.Resolve<Func<Context>>();
                    return new AlarmManager15(getContext);
                }).As<IAlarmManager>();
            }

            // Build.VersionCodes.O is API 26, so API 26 and newer use BackgroundSyncRunner26 and
            // older devices use BackgroundSyncRunner15.
            if ((int)Build.VersionCodes.O <= (int)Build.VERSION.SdkInt)
            {
                // The runner is reachable both as an unnamed IBackgroundTask and by the name
                // "sync". PreserveExistingDefaults keeps any IBackgroundTask registered earlier as
                // the unnamed default, so this runner is the default only when no other one was
                // registered first.
                builder.Register(ctx =>
                {
                    var context = ctx.Resolve<Func<Context>>();
                    return new BackgroundSyncRunner26(context);
                }).As<IBackgroundTask>().Named<IBackgroundTask>("sync")
                  .PreserveExistingDefaults();
            }
            else
            {
                builder.Register(ctx =>
                {
                    var context = ctx.Resolve<Func<Context>>();
                    return new BackgroundSyncRunner15(context);
                }).As<IBackgroundTask>().Named<IBackgroundTask>("sync")
                  .PreserveExistingDefaults();
            }

            // Feature Modules
            builder.RegisterModule<CrewClockPageModule>();
            builder.RegisterModule<JobAndTaskPageModule>();
            builder.RegisterModule<AttachmentModule>();
            builder.RegisterModule<ClockInModule>();
            builder.RegisterModule<TimeContainerModule>();
            builder.RegisterModule<TimeClockModule>();
            builder.RegisterModule<HelpViewModule>();
            builder.RegisterModule<Attestation.AttestationModule>();
            builder.RegisterModule<TimelineModule>();
            builder.RegisterModule<CommentsModule>();
            builder.RegisterModule<NotificationNativeModule>();
            builder.RegisterModule<QuotePageModule>();
            builder.RegisterModule<InvoicePageModule>();
            builder.RegisterModule<JobCustomerSearchModule>();
            builder.RegisterModule<CommunicationModule>();
            builder.RegisterModule<Customer.CustomerContactModule>();
            // Reminder-related views are registered in a separate method.
            RegisterViews(builder);

            builder.Register(ctx => new GeoFenceInfoFragment()).As<IGeofenceInfoView>().ExternallyOwned();
        }

        /// <summary>
        /// Registers the reminder list, edit, trigger and scheduler-picker fragments, each created
        /// fresh per resolve and not disposed by the container.
        /// </summary>
        private void RegisterViews(ContainerBuilder builder)
        {
            builder.Register(ctx => new ReminderIndexFragment()).As<IReminderIndexView>().ExternallyOwned();
            builder.Register(ctx => new ReminderEditFragment()).As<IReminderEditView>().ExternallyOwned();
            builder.Register(ctx => new ReminderEditActionBasedFragment()).As<IActionBasedTriggerView>()
                .ExternallyOwned();
            builder.Register(ctx => new ReminderEditCalendarBasedFragment()).As<ICalendarBasedTriggerView>()
                .ExternallyOwned();
            builder.Register(ctx => new SchedulerPickerFragment()).As<ISchedulerPickerView>().ExternallyOwned();
        }
    }
}
