/*
 * Registers the notification list view and the email settings view with Autofac under their view
 * interfaces. Both are marked externally owned, so the container does not dispose the fragments it
 * creates.
 */
using Autofac;
using VelraNia.Mobile.UI.Notification;

namespace VelraNia.Mobile.Droid.Features.Notifications
{
    public class NotificationNativeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<NotificationIndexFragment>().As<INotificationView>().ExternallyOwned();
            builder.RegisterType<EmailSettingsFragment>().As<VelraNia.Mobile.UI.Settings.EmailSettings.IEmailSettingsView>().ExternallyOwned();
        }
    }
}
