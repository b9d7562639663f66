/*
 * Registers the synchronization services in an Autofac container: the synchronizer, the sync
 * settings service, the notification hub service, the push object event notification and the
 * device installation mapper. Every registration uses a lambda that calls a constructor directly.
 * The synchronizer, settings service, hub service and push notification are single instances
 * shared by all consumers. Each lambda runs on first resolve, not here, so the order of
 * registrations within Load does not matter.
 */
using Autofac;
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.Geofences;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Notifications;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Core.Notifications;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.Reminders;
using Serilog;
using Attachment = VelraNia.Mobile.Domain.Attachment;

namespace VelraNia.Mobile.Core.Synchronization
{
    /// <summary>
    /// Autofac module that groups these registrations so a container builder can take them in one
    /// call.
    /// </summary>
    public class SynchronizationModule : AutoRegisterModule
    {
        /// <summary>
        /// Autofac calls this when the module is registered with a ContainerBuilder. It only adds
        /// registrations and creates nothing.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // The arguments are passed by position, so they must stay in the same order as the
            // Synchronizer constructor's parameters. Any constructor change needs a matching edit
            // here. Because the registration is SingleInstance, each dependency is resolved once,
            // on the first resolve of ISynchronizer, and kept for the container's life. The Func
            // of User is an Autofac factory: the synchronizer gets a user each time it invokes it,
            // instead of one user fixed at construction.
            builder.Register(ctx => new Synchronizer(ctx.Resolve<IDataAccess<ClockEvent>>(),
                                                     ctx.Resolve<IDataAccess<ClockEventBreak>>(),
                                                     ctx.Resolve<IDataAccess<ClockEventFaceAttachment>>(),
                                                     ctx.Resolve<IDataAccess<CompanySettings>>(),
                                                     ctx.Resolve<IDataAccess<JobStage>>(),
                                                     ctx.Resolve<INetworkStatus>(),
                                                     ctx.Resolve<IKeyValueStore>(),
                                                     ctx.Resolve<IClockEventApi>(),
                                                     ctx.Resolve<IClockEventSyncApi>(),
                                                     ctx.Resolve<IJobApi>(),
                                                     ctx.Resolve<ITaskApi>(),
                                                     ctx.Resolve<IGroupApi>(),
                                                     ctx.Resolve<IAttestationApi>(),
                                                     ctx.Resolve<WebApi.IAuthApi>(),
                                                     ctx.Resolve<IEmployeeApi>(),
                                                     ctx.Resolve<Serilog.ILogger>(),
                                                     ctx.Resolve<IJobService>(),
                                                     ctx.Resolve<IAttestationService>(),
                                                     ctx.Resolve<IClockEventService>(),
                                                     ctx.Resolve<ITimeClock>(),
                                                     ctx.Resolve<IReportingService>(),
                                                     ctx.Resolve<Func<Domain.Authentication.User>>(),
                                                     ctx.Resolve<IStorageManager>(),
                                                     ctx.Resolve<IReminderDefaults>(),
                                                     ctx.Resolve<IRemindersApi>(),
                                                     ctx.Resolve<IEmployeeService>(),
                                                     ctx.Resolve<ICommentService>(),
                                                     ctx.Resolve<IGroupService>(),
                                                     ctx.Resolve<Services.Customers.ICustomerService>(),
                                                     ctx.Resolve<ITaskService>(),
                                                     ctx.Resolve<ISyncSettingsService>(),
                                                     ctx.Resolve<IDomainMapper<Attachment, AttachmentCreationResult>>(),
                                                     ctx.Resolve<IDomainMapper<EmployeePermission, EmployeePermissionModel>>(),
                                                     ctx.Resolve<IDomainMapper<CompanySettings, CompanySettingsModel>>(),
                                                     ctx.Resolve<IInvoiceService>(),
                                                     ctx.Resolve<Storage.IStorageUtils>(),
                                                     ctx.Resolve<IQuoteService>(),
                                                     ctx.Resolve<IGeofenceService>()))
                   .As<ISynchronizer>()
                   .SingleInstance();
            
            // Also a singleton, and it is resolved inside the Synchronizer lambda above. Both
            // therefore share this one instance and the settings data access it wraps.
            builder.Register(ctx => new SyncSettingsService(ctx.Resolve<IDataAccess<Settings>>()))
                   .As<ISyncSettingsService>()
                   .SingleInstance();
            
            // The mapper it resolves comes from the registration below. Because this service is a
            // singleton, it keeps the first mapper instance it receives.
            builder.Register(ctx => 
                    new NotificationHubService(ctx.Resolve<IRegistrationApi>(), 
                        ctx.Resolve<IDomainMapper<DeviceInstallation, DeviceInstallationModel>>(),
                        ctx.Resolve<INetworkStatus>()))
                .As<INotificationHubService>()
                .SingleInstance();
            
            // AutoActivate makes Autofac build this instance when the container is built. It is
            // therefore created even if nothing ever resolves IPushObjectEventNotification.
            builder.Register(ctx => new PushObjectEventNotification(ctx.Resolve<ILogger>()))
                   .As<IPushObjectEventNotification>()
                   .SingleInstance()
                   .AutoActivate();

            // No lifetime is given, so Autofac's default applies and each resolve yields a new
            // mapper.
            builder.Register(ctx => new DeviceInstallationDomainMapper(ctx.Resolve<INotificationRegistration>()))
                .As<IDomainMapper<DeviceInstallation, DeviceInstallationModel>>();
        }
    }
}
