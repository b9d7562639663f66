namespace VelraNia.Mobile.Droid.Services.Notifications
{
    /// <summary>
    /// No members; channel ids are read from NotificationChannelService.
    /// </summary>
    public interface INotificationChannelService
    {
    }
}
