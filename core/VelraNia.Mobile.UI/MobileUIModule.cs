/*
 * Registers the view factory, built over the resolving lifetime scope, and the localized-string
 * lookup, which reports lookup failures, in the Autofac container.
 */
using Autofac;
using VelraNia.Mobile.Services;

namespace VelraNia.Mobile.UI
{
    public class MobileUIModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new ViewFactory(ctx.Resolve<ILifetimeScope>())).As<IViewFactory>();
            
            builder.Register(ctx => new UILocalizedStrings(ctx.Resolve<IReportingService>())).As<ILocalizedStrings>();
        }
    }
}
