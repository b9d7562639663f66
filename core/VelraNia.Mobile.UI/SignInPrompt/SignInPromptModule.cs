/*
 * Registers the sign-in prompt driver so ViewFactory.GetView can resolve it by its view type,
 * leaving disposal to the caller rather than the container.
 */
using Autofac;
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.SignInPrompt
{
    public class SignInPromptModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The SignInPromptParams argument comes from the resolve parameters rather than the
            // container, so this driver must be obtained through the GetView overload that takes a
            // param, with a SignInPromptParams instance.
            builder.Register((ctx, paramz) => new SignInPromptViewDriver(ctx.Resolve<ISignInPromptView>(),
                                                                         paramz.TypedAs<SignInPromptParams>(),
                                                                         ctx.Resolve<Services.Permissions.IPermissionService>(),
                                                                         ctx.Resolve<Services.DataPersistence.IKeyValueStore>(),
                                                                         ctx.Resolve<Services.Reminders.IReminderDefaults>(),
                                                                         ctx.Resolve<Interfaces.INotificationRegistry>(),
                                                                         ctx.Resolve<Interfaces.ISynchronizer>(),
                                                                         ctx.Resolve<System.Func<Domain.Authentication.User>>()))
                                                                         
                   .As<ViewDriver<ISignInPromptView>>()
                   .ExternallyOwned();
        }
    }
}
