/*
 * Kinds of notification list entries: tagged comments, followed jobs or customers, and headers.
 */
namespace VelraNia.Mobile.UI.Notification.Model
{
    public enum NotificationItemType
    {
        TaggedComment,
        FollowJob,
        Header,
        FollowCustomer
    }
}
