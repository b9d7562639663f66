/*
 * Autofac module that registers core services, mostly through lambdas that resolve constructor
 * dependencies from the context. Registrations marked SingleInstance share one object per
 * container. ICache, IReportingService and INotificationRegistration set no lifetime, so Autofac's
 * default gives a new instance on each resolve. ServiceInjector is auto-activated and is therefore
 * built along with the container.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.GpsTrak;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Notifications;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using FluentCache;
using FluentCache.Simple;
using Jobs = VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Customers;

namespace VelraNia.Mobile.Core
{
    public class CoreModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each resolve creates a separate dictionary cache, so entries are not shared between
            // consumers that resolve ICache independently.
            builder.Register(ctx => new FluentDictionaryCache()).As<ICache>();

            // AutoActivate builds this when the container is built, even if nothing depends on it.
            // The scope it receives is the one performing the resolve.
            builder.Register(ctx => new ServiceInjector(ctx.Resolve<ILifetimeScope>()))
                   .AutoActivate()
                   .SingleInstance();
            
            builder.Register(ctx =>
                        new ReportingService(ctx.Resolve<IReportingTransport>())).As<IReportingService>();

            // Every one of these dependencies must be registered, or the first resolve of
            // IPushObjectSyncService throws a DependencyResolutionException.
            builder.Register(ctx =>
                        new PushObjectSyncService(ctx.Resolve<IPushObjectEventNotification>(),
                        ctx.Resolve<Serilog.ILogger>(),
                        ctx.Resolve<IQuoteService>(),
                        ctx.Resolve<IInvoiceService>(), ctx.Resolve<ICustomerService>(), ctx.Resolve<IJobService>(), ctx.Resolve<ISynchronizer>(), ctx.Resolve<IEmployeeService>(), ctx.Resolve<ITaskService>()))
                   .As<IPushObjectSyncService>()
                   .SingleInstance();

            // AsSelf makes this resolvable only by its concrete type.
            builder.Register(ctx => new ApplicationMessageDispatcher())
                   .AsSelf()
                   .SingleInstance();
            
            builder.Register(ctx => new GpsTrakLocationConsumer(ctx.Resolve<IKeyValueStore>())).As<IGpsTrakLocationConsumer>()
                   .SingleInstance();

            builder.Register(ctx => new NotificationRegistration(
                ctx.Resolve<PlatformInfo>(),
                ctx.Resolve<IKeyValueStore>(),
                ctx.Resolve<IRegistrationApi>(),
                ctx.Resolve<IReportingService>()))
                .As<INotificationRegistration>();

            // A single clock service is shared by every consumer in the container.
            builder.Register(ctx => new SystemClockService()).As<ISystemClockService>()
                   .SingleInstance();
        }
    }
}
