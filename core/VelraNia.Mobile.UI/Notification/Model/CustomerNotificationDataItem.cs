/*
 * List item for a new comment on a followed customer, typed FollowCustomer. It carries the comment
 * id, the customer type and the comment itself, which the driver uses to open customer details.
 */
namespace VelraNia.Mobile.UI.Notification.Model
{
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Models;

    public class CustomerNotificationDataItem : NotificationDataItem
    {
        public int CommentID { get; }
        public string Description { get; }

        public string Time { get; }

        public Comment Comment { get; }

        public CustomerType CustomerType { get; }


        /// <summary>
        /// The title holds the customer name, and the driver passes the comment's own CommentId as
        /// commentID.
        /// </summary>
        public CustomerNotificationDataItem(int commentID, string title, string description, string time, CustomerType customerType, Comment comment)
            : base(title, NotificationItemType.FollowCustomer)
        {
            this.Description = description;
            this.Time = time;
            this.CommentID = commentID;
            this.Comment = comment;
            this.CustomerType = customerType;
        }
    }
}
