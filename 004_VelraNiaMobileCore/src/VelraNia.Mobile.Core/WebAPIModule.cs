using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.WebApi.ClockEvent;
using VelraNia.Mobile.WebApi.Configurations;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// The configuration, the HTTP <see cref="IWebApi"/> built from it and the Web API clients that use it.
    /// </summary>
    public class WebAPIModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new ConfigurationLoader()).AsSelf().SingleInstance();
            builder.Register(ctx => ctx.Resolve<ConfigurationLoader>().Load(ctx.Resolve<PlatformInfo>())).AsSelf().SingleInstance();

            builder.Register(ctx => new CSRequestHeaders()).As<IRequestHeaders>().SingleInstance();
            builder.Register(ctx => new RetryHandlerWebApiConfig(ctx.Resolve<Configuration>(), ctx.Resolve<IRequestHeaders>())).As<IWebApiConfig>();
            builder.Register(ctx => new CSWebApi(ctx.Resolve<IWebApiConfig>()))
                   .As<IWebApi>()
                   .Named<IWebApi>("common")
                   .SingleInstance();

            builder.Register(ctx => new AnnouncementApi(ctx.ResolveNamed<IWebApi>("common"))).As<IAnnouncementApi>();
            builder.Register(ctx => new FeedbackApi(ctx.ResolveNamed<IWebApi>("common"))).As<IFeedbackApi>();
            builder.Register(ctx => new FeedbackScoreApi(ctx.ResolveNamed<IWebApi>("common"))).As<IFeedbackScoreApi>();
        }
    }
}
