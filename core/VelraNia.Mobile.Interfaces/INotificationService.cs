namespace VelraNia.Mobile.Interfaces
{
    public interface INotificationService
    {
        void SendLocalForcedClockOutNotification(string message);

        /// <summary>
        /// reportingProperty and id are optional and default to null.
        /// </summary>
        void SendLocalNotification(string title, string message, string reportingProperty = null, int? id = null);

        /// <summary>
        /// The fence notification carries the job id.
        /// </summary>
        void SendGPSFenceNotification(string title, string message, int jobId);

        void ShowToast(string message, bool shortNotice = true);

        void SendGpsLeftJobNotification(string title, string message);
    }
}
