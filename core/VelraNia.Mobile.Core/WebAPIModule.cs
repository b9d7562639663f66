using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.WebApi.ClockEvent;
using VelraNia.Mobile.WebApi.Configurations;
using VelraNia.Mobile.WebApi.Customers;
using VelraNia.Mobile.WebApi.Quote;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// The configuration, the HTTP <see cref="IWebApi"/> built from it and the Web API clients that use it.
    /// </summary>
    public class WebAPIModule : AutoRegisterModule
    {
        /// <summary>
        /// Registration order here does not matter to Autofac. PlatformInfo must be registered by
        /// another module, or resolving Configuration fails.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new ConfigurationLoader()).AsSelf().SingleInstance();
            // Load runs once, on the first resolve of Configuration. Every later consumer gets
            // that same instance, so changes made after that first resolve are not picked up.
            builder.Register(ctx => ctx.Resolve<ConfigurationLoader>().Load(ctx.Resolve<PlatformInfo>())).AsSelf().SingleInstance();

            builder.Register(ctx => new CSRequestHeaders()).As<IRequestHeaders>().SingleInstance();
            // This is per-dependency, but CSWebApi is a singleton, so in practice only the first
            // config built is ever used by it.
            builder.Register(ctx => new RetryHandlerWebApiConfig(ctx.Resolve<Configuration>(), ctx.Resolve<IRequestHeaders>())).As<IWebApiConfig>();
            // Registered both as the default IWebApi and under the "common" name. Another module
            // registering its own IWebApi replaces only the default, not the "common" one.
            builder.Register(ctx => new CSWebApi(ctx.Resolve<IWebApiConfig>()))
                   .As<IWebApi>()
                   .Named<IWebApi>("common")
                   .SingleInstance();

            // Each client below is created per resolve, but they all share the one "common"
            // CSWebApi instance.
            builder.Register(ctx => new AnnouncementApi(ctx.ResolveNamed<IWebApi>("common"))).As<IAnnouncementApi>();
            builder.Register(ctx => new AttestationApi(ctx.ResolveNamed<IWebApi>("common"))).As<IAttestationApi>();
            builder.Register(ctx => new AuthApi(ctx.ResolveNamed<IWebApi>("common"))).As<IAuthApi>();
            builder.Register(ctx => new ClockEventApi(ctx.ResolveNamed<IWebApi>("common"))).As<IClockEventApi>();
            builder.Register(ctx => new ClockEventSyncApi(ctx.ResolveNamed<IWebApi>("common"))).As<IClockEventSyncApi>();
            builder.Register(ctx => new CommentWebApi(ctx.ResolveNamed<IWebApi>("common"))).As<ICommentWebApi>();
            builder.Register(ctx => new CustomerApi(ctx.ResolveNamed<IWebApi>("common"))).As<ICustomerApi>();
            builder.Register(ctx => new EmployeeApi(ctx.ResolveNamed<IWebApi>("common"))).As<IEmployeeApi>();
            builder.Register(ctx => new FeedbackApi(ctx.ResolveNamed<IWebApi>("common"))).As<IFeedbackApi>();
            builder.Register(ctx => new FeedbackScoreApi(ctx.ResolveNamed<IWebApi>("common"))).As<IFeedbackScoreApi>();
            builder.Register(ctx => new GroupApi(ctx.ResolveNamed<IWebApi>("common"))).As<IGroupApi>();
            builder.Register(ctx => new InvoiceApi(ctx.ResolveNamed<IWebApi>("common"))).As<IInvoiceApi>();
            builder.Register(ctx => new JobApi(ctx.ResolveNamed<IWebApi>("common"))).As<IJobApi>();
            builder.Register(ctx => new QuoteApi(ctx.ResolveNamed<IWebApi>("common"))).As<IQuoteApi>();
            builder.Register(ctx => new RegistrationApi(ctx.ResolveNamed<IWebApi>("common"))).As<IRegistrationApi>();
            builder.Register(ctx => new RemindersApi(ctx.ResolveNamed<IWebApi>("common"))).As<IRemindersApi>();
            builder.Register(ctx => new ScheduleEventApi(ctx.ResolveNamed<IWebApi>("common"))).As<IScheduleEventApi>();
            builder.Register(ctx => new StorageApi(ctx.ResolveNamed<IWebApi>("common"))).As<IStorageApi>();
            builder.Register(ctx => new TaskApi(ctx.ResolveNamed<IWebApi>("common"))).As<ITaskApi>();
            builder.Register(ctx => new TimeOffApi(ctx.ResolveNamed<IWebApi>("common"))).As<ITimeOffApi>();
            builder.Register(ctx => new TimeSheetApi(ctx.ResolveNamed<IWebApi>("common"))).As<ITimeSheetApi>();
            builder.Register(ctx => new VersionApi(ctx.ResolveNamed<IWebApi>("common"))).As<IVersionApi>();
        }
    }
}
