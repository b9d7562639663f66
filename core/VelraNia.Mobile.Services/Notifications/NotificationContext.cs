using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Notifications
{
    /// <summary>
    /// A server push notification: the time clock it came from and the sync it asks for (true when fully updated).
    /// </summary>
    public class NotificationContext
    {
        public string TimeClockIdentifier { get; set; }

        /// <summary>
        /// Null unless set, so check it before awaiting.
        /// </summary>
        public Func<Task<bool>> OnPerformSync { get; set; }
    }
}
