/*
 * Registers the email settings and language settings view drivers under ViewDriver of their view
 * interfaces, so ViewFactory.GetView can resolve them by view type.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Settings.EmailSettings;
using VelraNia.Mobile.UI.Settings.Language;

namespace VelraNia.Mobile.UI.Settings
{
    public class SettingsModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned means Autofac never disposes this driver; whoever requests the view
            // owns its lifetime.
            builder.Register(ctx =>  new EmailSettingsViewDriver(ctx.Resolve<IEmailSettingsView>(),
                                                                 ctx.Resolve<Services.Employees.IEmployeeService>(),
                                                                 ctx.Resolve<Interfaces.INetworkStatus>(),
                                                                 ctx.Resolve<IReportingService>(),
                                                                 ctx.Resolve<System.Func<Domain.Authentication.User>>()))
                   .As<ViewDriver<IEmailSettingsView>>()
                   .ExternallyOwned();


            // The language settings driver needs only its view, so it has no other dependencies to
            // resolve.
            builder.Register(ctx 
                             =>  new LanguageSettingsViewDriver(ctx.Resolve<ILanguageSettingsView>()))
                   .As<ViewDriver<ILanguageSettingsView>>()
                   .ExternallyOwned();
        }
    }

}
