/*
 * Holds the string keys of push notification payload fields and the sbyte codes that classify a
 * notification. Key covers the aps dictionary fields (alert, sound and content-available) and the
 * fields for sync, clock events, comments, employees, object sync and logout. Type numbers the
 * notification templates and kinds.
 */
namespace VelraNia.Mobile.Services.PushNotifications
{
    public static class PushNotificationConstants
    {
        /// <summary>
        /// Each constant is the literal field name, so its exact spelling and case are the data.
        /// For example, content-available contains a hyphen and clockEventId starts with a
        /// lowercase c.
        /// </summary>
        public static class Key
        {
            public const string APS = "aps";
            public const string Alert = "alert";
            public const string Sound = "sound";
            public const string Message = "message";
            public const string ContentAvailable = "content-available";
            public const string Action = "action";
            public const string Sync = "sync";
            public const string ClockEventId = "clockEventId";
            public const string ActionUpdateRequired = "actionUpdateRequired";
            public const string NotifyId = "notifyId";
            public const string EntityType = "entityType";
            public const string AdditionalData = "additionalData";
            public const string EmployeeIds = "employeeIds";
            public const string NewNotifications = "newNotifications";
            public const string CommentTitle = "commentTitle";
            public const string CommentMessage = "commentMessage";
            public const string AssociationType = "associationType";
            public const string AssociationId = "associationId";
            public const string CommentId = "commentId";
            public const string MutatedComment = "mutatedComment";
            public const string MobileAppObjectSync = "mobileAppObjectSync";
            public const string LogoutEmployee = "logoutEmployee";
            public const string Notify = "notify";
        }

        /// <summary>
        /// The codes are sbyte, so they must stay within -128 to 127. The values 1 to 9 are
        /// defined, and -1 marks an unknown type under the member name Unkown.
        /// </summary>
        public static class Type
        {
            public const sbyte Unkown = -1;
            public const sbyte NotificationTemplate = 1;
            public const sbyte SyncTemplate = 2;
            public const sbyte ClockEventActionTemplate = 3;
            public const sbyte CompanyActionTemplate = 4;
            public const sbyte NewNotifications = 5;
            public const sbyte MutatedComment = 6;
            public const sbyte MobileAppObjectSync = 7;
            public const sbyte LogoutEmployee = 8;
            public const sbyte SystemNotify = 9;
        }
    }
}
