/*
 * Section divider row, such as Today or Earlier, that carries only a title.
 */
namespace VelraNia.Mobile.UI.Notification.Model
{
    public class HeaderNotificationItem : NotificationDataItem
    {
        public HeaderNotificationItem(string title)
            : base(title, NotificationItemType.Header)
        { }
    }
}
