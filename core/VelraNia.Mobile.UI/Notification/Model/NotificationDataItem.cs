/*
 * Base row for the notification list: a display title plus the item type that each subclass fixes
 * in its constructor.
 */
namespace VelraNia.Mobile.UI.Notification.Model
{
    public class NotificationDataItem
    {
        public string Title { get; }
        public NotificationItemType NotificationItemType;

        public NotificationDataItem(string title, NotificationItemType type)
        {
            Title = title;
            this.NotificationItemType = type;
        }
    }
}
