/*
 * Application message that carries a NotificationContext; the sender goes to the
 * ApplicationMessage base and the notification is fixed at construction.
 */
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Services.Notifications;

namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class ApplicationNotificationMessage : ApplicationMessage
    {
        public NotificationContext Notification { get; }

        public ApplicationNotificationMessage(object sender, NotificationContext notification) : base(sender)
        {
            Notification = notification;
        }
    }
}
