using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domains;

namespace VelraNia.Mobile.Interfaces
{
    /// <summary>
    /// Published through ISynchronizer.SyncQueueEvent.
    /// </summary>
    public class SyncQueueEventPackage
    {
        /// <summary>
        /// The clock events not yet sent to the server.
        /// </summary>
        public IEnumerable<ClockEvent> ClockEvents { get; set; }

        /// <summary>
        /// <see cref="SyncQueueEventType.QueueCompleted"/> once a sync has sent the whole queue; otherwise null.
        /// </summary>
        public SyncQueueEventType? EventType { get; set; }
    }
}
