/*
 * Immutable list item for a comment in which the current user is tagged. The base type is always
 * TaggedComment, and the whole Comment is kept so that a tap can route by its association.
 */
using System;

namespace VelraNia.Mobile.UI.Notification.Model
{
    using VelraNia.Mobile.Domain;

    public class CommentNotificationDataItem : NotificationDataItem
    {
        public int? AssociationId { get; }
        public Guid? AssociationGuid { get; }

        public string UserIntial { get; }

        public string Description { get; }

        public string Time { get; }

        public string Color { get; }

        public Comment Comment { get; }

        /// <summary>
        /// The association id and guid may each be null. The driver fills them from the comment and
        /// passes the comment's EmployeeAvatar as the initial.
        /// </summary>
        public CommentNotificationDataItem(int? associationId, Guid? associationGuid, string color, string title, string description, string time, string initial, Comment comment)
            : base(title, NotificationItemType.TaggedComment)
        {
            this.Description = description;
            this.Time = time;
            this.Color = color;
            this.UserIntial = initial;
            this.AssociationId = associationId;
            this.AssociationGuid = associationGuid;
            this.Comment = comment;
        }
    }
}
