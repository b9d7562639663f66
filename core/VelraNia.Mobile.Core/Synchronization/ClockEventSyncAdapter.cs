/*
 * Moves clock events between the local store and the server in both directions. Pull takes the
 * server's in-progress events. It merges each one into its matching local in-progress event, or
 * inserts it, and then deletes local in-progress events that have a server id but are no longer
 * listed. Push sends unsynced local events and copies server ids back onto the ones it can match.
 * It then links their face attachments to those ids and uploads them. ClockEventSyncAdapterSupport
 * holds the matching and merge rules, and a static semaphore stops any Pull and Push from
 * overlapping.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.WebApi;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Synchronization
{
    public class ClockEventSyncAdapter : IDomainSyncAdapter
    {
        /// <summary>
        /// Static with a count of one, so it is shared by every adapter instance and admits one
        /// Pull or Push at a time. Each return path must call ReleaseWait once, because WaitAsync
        /// has no timeout and a missed release blocks all later syncs.
        /// </summary>
        private static readonly SemaphoreSlim Lock = new SemaphoreSlim(1);

        private readonly IClockEventSyncAdapterSupport _support;
        private readonly IClockEventApi _clockEventApi;
        private readonly IClockEventSyncApi _syncApi;
        private readonly IClockEventService _ceService;
        private readonly IDataAccess<ClockEvent> _ceDataAccess;
        private readonly IReportingService _reportingService;
        private readonly ITimeClock _timeClock;

        bool IDomainSyncAdapter.CanPush
        {
            get { return true; }
        }

        bool IDomainSyncAdapter.CanPull
        {
            get { return true; }
        }

        Type IDomainSyncAdapter.DomainType
        {
            get { return typeof(ClockEvent); }
        }

        public ClockEventSyncAdapter(
            IClockEventSyncAdapterSupport support,
            IClockEventApi clockEventApi,
            IClockEventSyncApi syncApi,
            IClockEventService ceService,
            IDataAccess<ClockEvent> ceDataAccess,
            IReportingService reportingService,
            ITimeClock timeClock)
        {
            _support = support;
            _clockEventApi = clockEventApi;
            _syncApi = syncApi;
            _ceDataAccess = ceDataAccess;
            _reportingService = reportingService;
            _ceService = ceService;
            _timeClock = timeClock;
        }

        async Task<bool> IDomainSyncAdapter.Pull(DateTime lastSyncDate)
        {
            try
            {
                await Lock.WaitAsync();

                var ceWebApiPackage = await _clockEventApi.GetInProgress();
                // A failed request returns false and leaves local data as it was.
                if (!ceWebApiPackage.IsSuccess)
                {
                    ReleaseWait();
                    return false;
                }

                var serverClockEvents = ceWebApiPackage.Data;

                // Snapshot taken before the loop, so rows inserted or updated below are not
                // rematched against it.
                var localEventsInProgress = _ceDataAccess.Get()
                    .Where(x => !x.End.HasValue)
                    .ToArray();

                foreach (var ceModel in serverClockEvents)
                {
                    var ce = ceModel.ToUtcClockEvent();
                    // Matching converts the model again rather than reusing ce, so the matcher
                    // sees a fresh object that has not yet been given the local fields.
                    var local = localEventsInProgress
                        .FirstOrDefault(l => _support.MatchClockEvents(ceModel.ToUtcClockEvent(), l));

                    // The server copy becomes the stored row, with selected local-only fields
                    // copied onto it below.
                    ce.IsSynced = true;
                    if (local != null)
                    {
                        ce.IsFromThisDevice = local.IsFromThisDevice;
                        ce.LocalId = local.LocalId;
                        ce.LocalPreviousClockEventId = local.LocalPreviousClockEventId;
                        ce.IsTaskSwitch = local.IsTaskSwitch;
                        ce.Notes = local.Notes;
                        ce.End = local.End;

                        // Breaks are merged only when the local event has some; otherwise the
                        // server's breaks are kept unchanged.
                        if (local.HasBreaks)
                            ce.Breaks = _support.MergeBreaks(local?.Breaks, ce?.Breaks).ToList();

                        // Union of both sides, deduplicated by AttachmentId, so attachments known
                        // only locally survive the server overwrite.
                        ce.Attachments = _support.MergeAttachments(
                                local.Attachments, ce.Attachments).ToList();

                        // Local locations replace the server's only when they were recorded on
                        // this device.
                        if (local.HasLocations && local.IsFromThisDevice)
                            ce.Locations = local.Locations;

                        // LocalId was copied from the local row, so this updates that row instead
                        // of adding a new one.
                        _ceDataAccess.Update(ce);
                        continue;
                    }

                    // With no in-progress match, the service gets one more check for a similar
                    // local event; the server event is inserted only when none exists, which
                    // avoids duplicates.
                    var existing = _ceService.FindSimilarLocalClockEvent(ce);
                    if (existing == null)
                        _ceDataAccess.Insert(ce);
                }

                // Rows with ClockEventId 0 have never reached the server, so they are never
                // deleted here and wait for Push.
                var localsToDelete = localEventsInProgress
                    .Where(x => x.ClockEventId != 0);

                foreach (var local in localsToDelete)
                {
                    var server = serverClockEvents
                        .FirstOrDefault(x => _support.MatchClockEvents(x.ToUtcClockEvent(), local));

                    if (server == null)
                    {
                        // The local event has a server id but the server no longer lists it as in
                        // progress.
                        _ceDataAccess.Delete(local);
                    }
                }

                ReleaseWait();
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception is reported and turned into false, after the semaphore is
                // released.
                _reportingService.HandledException(ex);
                ReleaseWait();
                return false;
            }
        }

        async Task<bool> IDomainSyncAdapter.Push(DateTime lastSyncDate)
        {
            try
            {
                await Lock.WaitAsync();

                var clockEventsToSync = _ceDataAccess.Get(x => x.IsSynced == false).ToArray();
                // Nothing to send counts as success.
                if (clockEventsToSync.Length == 0)
                {
                    ReleaseWait();
                    return true;
                }
                
                var timeClockId = _timeClock.Identifyer;

                // PurgeSyncedLocations yields the same objects held in clockEventsToSync. As the
                // sequence is enumerated, it removes locations that already have a server id from
                // their lists, so only new locations are sent.
                var returnedServerData = await _syncApi.PostClockEventsAsync(
                    _support.PurgeSyncedLocations(clockEventsToSync).Select(x => x.ToModel()),
                    timeClockId);

                // A null or empty reply leaves every event unsynced, so the whole batch is sent
                // again on the next Push.
                if (returnedServerData.IsNullOrEmpty())
                {
                    ReleaseWait();
                    return false;
                }

                // Lazy: each FirstOrDefault below converts the returned models again.
                var returnedClockEvents = returnedServerData.Select(x => x.ToUtcClockEvent());

                foreach (var local in clockEventsToSync)
                {
                    var server = returnedClockEvents
                        .FirstOrDefault(x => _support.MatchClockEvents(local, x));

                    // Unmatched local events stay unsynced and are resent on the next Push.
                    if (server == null) continue;

                    local.ClockEventId = server.ClockEventId;
                    local.IsSynced = true;
                    _ceDataAccess.Update(local);

                    // Giving face attachments the server id is what makes UploadFaceAttachments
                    // pick them up, since it selects only ServerClockEventId above zero.
                    _support.MapServerIdToFaceAttachments(local.LocalId, server.ClockEventId);
                }

                await _ceService.DeleteClockEventsSynced();
                await _support.UploadFaceAttachments();

                // Counted again after the service cleanup. For example, if 3 events are sent and 2
                // match, 1 stays unsynced and Push returns false.
                var moreToSync = _ceDataAccess.Get(x => x.IsSynced == false).Count() != 0;

                ReleaseWait();
                return !moreToSync;
            }
            catch (System.Exception ex)
            {
                _reportingService.HandledException(ex);
                ReleaseWait();
                return false;
            }
        }

        private static void WaitMutex()
        {
            Lock.Wait(TimeSpan.FromMinutes(5));
        }

        private static void ReleaseWait()
        {
            Lock.Release();
        }
    }

    /// <summary>
    /// Matching and merge rules and face-attachment upload used by ClockEventSyncAdapter.
    /// </summary>
    public class ClockEventSyncAdapterSupport : IClockEventSyncAdapterSupport
    {
        private readonly IClockEventSyncApi _syncApi;
        private readonly IDataAccess<ClockEventFaceAttachment> _cefaDataAccess;
        private readonly IReportingService _reportingService;
        private readonly ITimeClock _timeClock;
        private readonly Storage.IStorageManager _storageManager;
        private readonly Storage.IStorageUtils _storageUtils;

        public ClockEventSyncAdapterSupport(
            IClockEventSyncApi syncApi,
            IDataAccess<ClockEventFaceAttachment> cefaDataAccess,
            IReportingService reportingService,
            ITimeClock timeClock,
            Storage.IStorageManager storageManager,
            Storage.IStorageUtils storageUtils)
        {
            _syncApi = syncApi;
            _cefaDataAccess = cefaDataAccess;
            _reportingService = reportingService;
            _timeClock = timeClock;
            _storageManager = storageManager;
            _storageUtils = storageUtils;
        }

        /// <summary>
        /// Lazy iterator that changes each event in place and yields the same instance; events with
        /// null Locations pass through untouched.
        /// </summary>
        IEnumerable<ClockEvent> IClockEventSyncAdapterSupport.PurgeSyncedLocations(IEnumerable<ClockEvent> clockEvents)
        {
            foreach (var ce in clockEvents)
            {
                if (ce.Locations != null)
                    ce.Locations.RemoveAll(x => x.ClockEventLocationId > 0);

                yield return ce;
            }
        }

        /// <summary>
        /// Uploads face attachments that already have a server clock event id. Each file is read
        /// and wrapped with the storage utils as resizer. A MemberAccessException while building
        /// the source reports and deletes the record, so it is dropped for good. Any other
        /// exception reports and skips it, so it is tried again next time. After the blob upload
        /// and PostFaceCapture, the record is deleted only when the post succeeds. Exceptions from
        /// the upload or post are not caught here and reach the caller.
        /// </summary>
        async Task IClockEventSyncAdapterSupport.UploadFaceAttachments()
        {
            var faceAttachmentsToUpload = _cefaDataAccess.Get(x => x.ServerClockEventId > 0).ToList();

            if (faceAttachmentsToUpload.IsNullOrEmpty())
                return;

            foreach (var faceAttachment in faceAttachmentsToUpload)
            {
                var byteArr = _storageUtils.GetFile(faceAttachment.LocalCapturePath);

                Storage.AttachmentSource imageSource;

                try
                {
                    imageSource = Storage.AttachmentSource.FromByteArray(
                        byteArr,
                        faceAttachment.FileName,
                        resizer: _storageUtils);
                }
                catch (MemberAccessException ex)
                {
                    _reportingService.HandledException(ex, new Dictionary<string, string>
                    {
                        { "Area", "Resize Face Attachment" },
                    });
                    _cefaDataAccess.Delete(faceAttachment);
                    continue;
                }
                catch (Exception ex)
                {
                    _reportingService.HandledException(ex, new Dictionary<string, string>
                    {
                        { "Area", "Reading Face Attachment" },
                    });
                    continue;
                }


                var blobUploadResult = await _storageManager.UploadBlobAsync(imageSource);
                var faceAttachmentResult = await _syncApi.PostFaceCapture(new Models.ClockEventFaceAttachmentModel
                {
                    AttachmentId = blobUploadResult.AttachmentId,
                    ClockEventId = faceAttachment.ServerClockEventId,
                    CaptureAction = faceAttachment.CaptureAction
                }, _timeClock.Identifyer);

                if (faceAttachmentResult.IsSuccess)
                {
                    _cefaDataAccess.Delete(faceAttachment);
                }
            }
        }

        /// <summary>
        /// Server ids decide when both are nonzero: ids 5 and 7 give false even if everything else
        /// is equal. Otherwise the events match when Start compares equal as ToString text and job,
        /// task and employee ids are equal.
        /// </summary>
        bool IClockEventSyncAdapterSupport.MatchClockEvents(ClockEvent a, ClockEvent b)
        {
            if (a.ClockEventId != 0 && b.ClockEventId != 0)
                return a.ClockEventId == b.ClockEventId;

            if (a.Start.ToString() == b.Start.ToString()
                && a.JobId == b.JobId && a.TaskId == b.TaskId && a.EmployeeId == b.EmployeeId)
                return true;

            return false;
        }

        void IClockEventSyncAdapterSupport.MapServerIdToFaceAttachments(int localClockEventId, int serverClockEventId)
        {
            // Attachments are linked by the local clock event id; every one found gets the server
            // id and is saved.
            var faceAttachments = _cefaDataAccess.Get(x => x.LocalClockEventId == localClockEventId).ToList();
            if (faceAttachments.IsNullOrEmpty()) return;

            foreach (var faceAttachment in faceAttachments)
            {
                faceAttachment.ServerClockEventId = serverClockEventId;
                _cefaDataAccess.Update(faceAttachment);
            }
        }

        IEnumerable<ClockEventAttachment> IClockEventSyncAdapterSupport.MergeAttachments(
            IEnumerable<ClockEventAttachment> firstSet,
            IEnumerable<ClockEventAttachment> secondSet)
        {
            // Nulls count as empty. Because the first set is concatenated first, DistinctBy keeps
            // its attachment when both sides share an AttachmentId, so the local copy wins.
            return Enumerable
                .Concat(firstSet.EmptyIfNull(), secondSet.EmptyIfNull())
                .DistinctBy(a => a.AttachmentId)
                .EmptyIfNull();
        }

        /// <summary>
        /// Lazy merge. The first pass yields, for each local break, either its server counterpart
        /// or the local break itself. The second pass yields the server breaks that no local break
        /// matched. For example, local break A at 9:00 with server breaks B at 9:00 and C at 12:00
        /// yields B, carrying A's ids, then C.
        /// </summary>
        IEnumerable<ClockEventBreak> IClockEventSyncAdapterSupport.MergeBreaks(
            IEnumerable<ClockEventBreak> locals,
            IEnumerable<ClockEventBreak> servers)
        {
            var localBreaks = locals.EmptyIfNull().ToArray();
            var serverBreaks = servers.EmptyIfNull().ToArray();

            foreach (var localBreak in localBreaks)
            {
                // other than Id, falls back to exact match of timestamp which isn't unique, but localBreak runs first
                var serverBreak = serverBreaks.FirstOrDefault(x =>
                    x.ClockEventBreakId == localBreak.ClockEventBreakId || x.Start.ToString() == localBreak.Start.ToString());

                localBreak.IsSynced = true;

                if (serverBreak == null)
                {
                    yield return localBreak;
                }
                else
                {
                    // The server's End is kept; the local End fills it only when the server has
                    // none.
                    serverBreak.End = serverBreak.End ?? localBreak.End;
                    serverBreak.IsSynced = true;
                    // The merged break takes the local Id and LocalClockEventId.
                    serverBreak.Id = localBreak.Id;
                    serverBreak.LocalClockEventId = localBreak.LocalClockEventId;
                    yield return serverBreak;
                }
            }

            // Uses the same id-or-start test as the first pass, so no server break is yielded
            // twice.
            foreach (var serverBreak in serverBreaks)
            {
                var added = localBreaks.Any(x =>
                    x.ClockEventBreakId == serverBreak.ClockEventBreakId || x.Start.ToString() == serverBreak.Start.ToString());

                serverBreak.IsSynced = true;

                if (!added)
                    yield return serverBreak;
            }
        }
    }
}
