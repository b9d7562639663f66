namespace VelraNia.Mobile.Droid.Services
{
    using VelraNia.Mobile.Droid.Services.Notifications;

    /// <summary>
    ///     The notification channel ids the notification builders post to.
    /// </summary>
    public static class Channels
    {
        /// <summary>
        /// Same string as the channel service's active clock event id, so changing that id changes
        /// this one too.
        /// </summary>
        public const string ActiveClockChannel = NotificationChannelService.ActiveClockEventChannelId;
    }
}
