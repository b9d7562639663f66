/*
 * Constant key names for a key-value store, grouped under Common.KeyValueStoreKeys. Most are fixed
 * keys. Those containing {0} are format strings and need an argument before use, which gives each
 * argument its own stored entry.
 */
namespace VelraNia.Mobile.Domain
{
    public static class Common
    {
        /// <summary>
        /// These strings are the stored keys themselves. Changing a value points reads at a
        /// different entry, and anything saved under the old key is no longer found.
        /// </summary>
        public static class KeyValueStoreKeys
        {
            public const string JobOnlyOne = "JobOnlyOne";
            public const string JobCheckedOnlyOne = "JobCheckedOnlyOne";
            public const string IsInKioskMode = "IsInKioskMode";
            public const string LastApiRetrievalKey = "last-api-retrieval";
            public const string HasNewNotification = "HasNewNotification";
            public const string HasMutatedComment = "HasMutatedComment";

            /// <summary>
            /// Format string with one placeholder. For example,
            /// string.Format(CommentLastNotificationDateTime, 42) gives NotificationLastSync:42, so
            /// each argument keeps a separate timestamp.
            /// </summary>
            public const string CommentLastNotificationDateTime = "NotificationLastSync:{0}";

            /// <summary>
            /// Both reminder keys take one argument in place of {0}. Used without string.Format,
            /// they would read and write the entry whose key contains the literal braces.
            /// </summary>
            public const string EmployeeEstablishedFormat = "reminders:employee-established:{0}";
            public const string EmployeeDefaultKeyFormat = "reminders:defaults:{0}";
            public const string ActiveClockNotificationEnabledKey = "IsActiveClockNotificationEnabled";
            public const string LastClockEventsPostedDateKey = "clockevents:lastSyncTime";
            public const string NextNetworkChangeDateTime = "NextNetworkChangeDateTime";
            public const string UserAcknowledgedNewVersionKey = "user_ack_new_version";
            public const string AdjustedAccuracyRequirementKey = "gps_trak:adjusted_accuracy";
            public const string LastAppVersion = "lastAppVersion";
            public const string NHRegistrationDate = "__NHRegistrationDate";
            public const string NHDeviceHandle = "__NHDeviceHandle";
            public const string NHDeviceHandleAppVersion = "__NHDeviceHandleAppVersion";
            public const string NHInstallationId = "__NHInstallationId";
            /// <summary>
            /// The three keys that share the TimeChanges prefix hold the last system time, date
            /// stamp and time zone id as separate entries.
            /// </summary>
            public const string LastSystemTimeKey = "TimeChanges:LastSystemTime";
            public const string LastDateTimeStampKey = "TimeChanges:LastDateTimeStamp";
            public const string LastTimeZoneIdKey = "TimeChanges:LastTimeZoneId";
            public const string IdentifyerKey = "timeclock:id";
            public const string PermissionOneTimeConst = "ClockInViewLocationPermission";

            public const string HasLaunchedOnce = "HasLaunchedOnce";
            public const string DeviceTime = "DeviceTime";
            /// <summary>
            /// Format key like the reminder keys; it needs one argument for {0}.
            /// </summary>
            public const string EstablishedUsersKeyFormat = "attestation:established_users:{0}";
            public const string FirstLaunchNotificationDeleteKey = "FirstLaunchNotificationDeleteKey";
            public const string LastSendDateKey = "gpstrak:last_send_date";
            public const string NeedEmployeeSyncKey = "need_employee_sync";
            public const string SelectedSearchTab = "selected_search_tab";
            public const string SelectedSchedulerTab = "selected_scheduler_tab";

            /// <summary>
            /// Two separate entries: one for the current culture and one for the default culture.
            /// </summary>
            public const string CultureInfo = "culture_info";
            public const string DefaultCultureInfo = "default_culture_info";
		}
    }
}
