/*
 * Declares helpers used while syncing clock events. They cover purging synced locations, uploading
 * face attachments and mapping them to server ids, matching events, and merging local and server
 * attachment and break sets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Core.Synchronization
{
    public interface IClockEventSyncAdapterSupport
    {
        IEnumerable<ClockEvent> PurgeSyncedLocations(IEnumerable<ClockEvent> clockEvents);
        Task UploadFaceAttachments();
        bool MatchClockEvents(ClockEvent a, ClockEvent b);
        /// <summary>
        /// Links face attachments recorded under a local clock event id to the id the server
        /// assigned.
        /// </summary>
        void MapServerIdToFaceAttachments(int localClockEventId, int serverClockEventId);
        IEnumerable<ClockEventAttachment> MergeAttachments(
            IEnumerable<ClockEventAttachment> firstSet,
            IEnumerable<ClockEventAttachment> secondSet);

        IEnumerable<ClockEventBreak> MergeBreaks(
            IEnumerable<ClockEventBreak> localBreaks,
            IEnumerable<ClockEventBreak> serverBreaks);
    }
}
