/*
 * Loads and saves clock events together with their child rows (breaks, locations, attachments,
 * face attachments, time changes, exceptions and attestation responses), and on reads attaches the
 * Job and TaskCode each event references. Reads query the event table first, then fill each
 * event's child collections. Find does this with one query per table for a single event, while the
 * Get overloads do one bulk query per table grouped by LocalClockEventId. Insert, Update and their
 * batch forms all share one upsert routine: it decides per event whether to insert, update or
 * skip, stamps the event's LocalId onto its children, then diffs each child table against stored
 * rows to insert, update and delete. Deletes remove child rows before event rows. Bulk lookups
 * filter by an id list only while the id count is below InClauseLimit(); otherwise they read the
 * whole table and filter in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;

namespace VelraNia.Mobile.Core.ClockEvents
{
    /// <summary>
    /// Overrides the shared SQLite access for ClockEvent so that its public Get, Find, Insert,
    /// Update and Delete cover the whole event graph. Inside this class, calls to base.Get,
    /// base.Find, base.InsertAll, base.UpdateAll and base.DeleteAll reach the plain single-table
    /// operations, so they never recurse into the child handling here.
    /// </summary>
    public class ClockEventDataAccess : SharedSQLiteDataAccess<ClockEvent>
    {
        /// <summary>
        /// The seven child tables below all point back to an event through LocalClockEventId, which
        /// is matched against the event's LocalId on every read, save and delete.
        /// </summary>
        private readonly IDataAccess<ClockEventBreak> _clockEventBreakDataAccess;
        private readonly IDataAccess<ClockEventLocation> _clockEventLocationDataAccess;
        private readonly IDataAccess<ClockEventAttachment> _clockEventAttachmentDataAccess;
        private readonly IDataAccess<ClockEventFaceAttachment> _clockEventFaceAttachmentDataAccess;
        private readonly IDataAccess<ClockEventTimeChange> _clockEventTimeChangeDataAccess;
        private readonly IDataAccess<ClockException> _clockExceptionDataAccess;
        private readonly IDataAccess<Response> _responseDataAccess;
        /// <summary>
        /// Lookup tables resolved through the event's JobId and TaskId. Reads attach them, but
        /// neither the save path nor the delete path writes to these two tables.
        /// </summary>
        private readonly IDataAccess<Job> _jobDataAccess;
        private readonly IDataAccess<TaskCode> _taskCodeDataAccess;

        /// <summary>
        /// The database goes to the base class for the event table itself. The nine data accesses
        /// are kept for the child and lookup work done by the private helpers.
        /// </summary>
        public ClockEventDataAccess(IVelraNiaDatabase db,
            IDataAccess<ClockEventBreak> breakDataAccess,
            IDataAccess<ClockEventLocation> locationDataAccess,
            IDataAccess<ClockEventAttachment> attachmentDataAccess,
            IDataAccess<ClockEventFaceAttachment> faceAttachmentDataAccess,
            IDataAccess<ClockEventTimeChange> timeChangeDataAccess,
            IDataAccess<ClockException> exceptionDataAccess,
            IDataAccess<Response> responseDataAccess,
            IDataAccess<Job> jobDataAccess,
            IDataAccess<TaskCode> taskCodeDataAccess)
            : base(db)
        {
            _clockEventBreakDataAccess = breakDataAccess;
            _clockEventLocationDataAccess = locationDataAccess;
            _clockEventAttachmentDataAccess = attachmentDataAccess;
            _clockEventFaceAttachmentDataAccess = faceAttachmentDataAccess;
            _clockEventTimeChangeDataAccess = timeChangeDataAccess;
            _clockExceptionDataAccess = exceptionDataAccess;
            _responseDataAccess = responseDataAccess;
            _jobDataAccess = jobDataAccess;
            _taskCodeDataAccess = taskCodeDataAccess;
        }

        #region Public Methods

        public override IEnumerable<ClockEvent> Get()
        {
            // Reads every event row with no filter; the children are filled afterwards from
            // full-table reads.
            IEnumerable<ClockEvent> clockEventList = base.Get();

            // getAll skips building id sets, because every child row could belong to some event.
            // GetAllChildData is an iterator, so the child queries and the assignments only happen
            // when the caller enumerates the result. Enumerating it a second time repeats all of
            // them.
            return GetAllChildData(clockEventList, getAll: true);
        }

        public override IEnumerable<ClockEvent> Get(Expression<Func<ClockEvent, bool>> predicate)
        {
            // Materialised once because the filtered path walks the events four times: once each
            // to build the LocalId, JobId and TaskId sets, then again in the assign-and-yield
            // loop. The list keeps all four walks on the same event objects.
            List<ClockEvent> clockEventList = base.Get(predicate).ToList();

            // Without getAll, child rows are fetched only for the LocalIds in this list, so a
            // narrow predicate reads only the related child rows.
            return GetAllChildData(clockEventList);
        }

        public override ClockEvent Find(Expression<Func<ClockEvent, bool>> predicate)
        {
            // A null result from the base Find is passed to GetChildData, which returns it
            // unchanged without querying anything.
            ClockEvent clockEvent = base.Find(predicate);

            // Uses per-event queries rather than the bulk grouping: nine queries in all, one for
            // Job, one for TaskCode and one for each of the seven child tables.
            return GetChildData(clockEvent);
        }

        public override int Insert(ClockEvent clockEvent)
        {
            // A null event returns 0 without touching the database.
            if (clockEvent == null)
            {
                // Early Bail
                return 0;
            }

            List<ClockEvent> clockEventList = new List<ClockEvent> { clockEvent };

            // Runs the full upsert. An event that already exists is updated rather than inserted;
            // it exists when its LocalId has a stored row or, when its LocalId is 0, when a row
            // matches on EmployeeId, Start, JobId and TaskId.
            SaveAllChildData(clockEventList);
            // Returns the event's LocalId as it stands after the save, not the row count. When the
            // upsert matched an existing row, this is that row's LocalId, which SaveAllChildData
            // copied onto the event.
            return clockEvent.LocalId;
        }

        public override int InsertAll(IEnumerable<ClockEvent> clockEventList)
        {
            // An empty or null sequence returns 0 before any query runs.
            if (clockEventList.IsNullOrEmpty())
            {
                // Early Bail
                return 0;
            }

            // Returns the number of event rows inserted plus updated, as summed by
            // SaveAllChildData. Child rows are written but not counted.
            return SaveAllChildData(clockEventList.ToList());
        }

        public override int Update(ClockEvent clockEvent)
        {
            // A null event returns 0 without touching the database.
            if (clockEvent == null)
            {
                // Early Bail
                return 0;
            }

            List<ClockEvent> clockEventList = new List<ClockEvent> { clockEvent };

            // Same upsert as Insert, but returns the count. Example: an event whose own fields
            // match its stored row but whose Breaks changed returns 0. Its breaks are still
            // written, but only event rows passed to base.InsertAll and base.UpdateAll add to the
            // count.
            return SaveAllChildData(clockEventList);
        }

        public override int UpdateAll(IEnumerable<ClockEvent> clockEventList)
        {
            if (clockEventList.IsNullOrEmpty())
            {
                // Early Bail
                return 0;
            }

            // Identical to InsertAll. Either call inserts new events, updates changed ones and
            // syncs their children.
            return SaveAllChildData(clockEventList.ToList());
        }

        public override int Delete(ClockEvent clockEvent)
        {
            // A null event returns 0 without touching the database.
            if (clockEvent == null)
            {
                // Early Bail
                return 0;
            }

            List<ClockEvent> clockEventList = new List<ClockEvent> { clockEvent };

            // Removal is driven by the event's LocalId alone. Stored child rows are looked up and
            // deleted, so children absent from the passed object are still removed. Returns the
            // number of event rows deleted.
            return DeleteAllChildData(clockEventList);
        }

        public override int DeleteAll(IEnumerable<ClockEvent> clockEventList)
        {
            if (clockEventList.IsNullOrEmpty())
            {
                // Early Bail
                return 0;
            }

            // The sequence goes through without being copied into a list, so DeleteAllChildData
            // enumerates the caller's sequence directly when it builds the LocalId set.
            return DeleteAllChildData(clockEventList);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Fills one event with a separate query per related table. Collections are matched on
        /// LocalClockEventId equal to the event's LocalId, which is the same key the save path
        /// stamps on every child.
        /// </summary>
        private ClockEvent GetChildData(ClockEvent clockEvent)
        {
            if (clockEvent != null)
            {
                // Get the child items
                clockEvent.Job = _jobDataAccess.Find(_ => _.JobId == clockEvent.JobId);
                // Job and Task take whatever Find returns, so a lookup row that is not stored
                // leaves the property as that result. Each child collection is passed through
                // ToNullSafeList before being assigned.
                clockEvent.Task = _taskCodeDataAccess.Find(_ => _.TaskId == clockEvent.TaskId);
                clockEvent.Breaks = _clockEventBreakDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.Locations = _clockEventLocationDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.Attachments = _clockEventAttachmentDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.FaceAttachments = _clockEventFaceAttachmentDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.TimeChanges = _clockEventTimeChangeDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.Exceptions = _clockExceptionDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
                clockEvent.AttestationResponses = _responseDataAccess.Get(_ => _.LocalClockEventId == clockEvent.LocalId).ToNullSafeList();
            }

            return clockEvent;
        }

        /// <summary>
        /// Batch form of GetChildData. It builds one lookup per related table, then assigns from
        /// those lookups in a single pass, so the number of queries does not grow with the number
        /// of events. The getAll flag chooses between full-table reads and id-filtered reads.
        /// </summary>
        private IEnumerable<ClockEvent> GetAllChildData(IEnumerable<ClockEvent> clockEventList, bool getAll = false)
        {
            // One lookup per child table, mapping LocalClockEventId to its rows. They start empty,
            // so any table left unqueried (for example, when the id set is empty) gives each event
            // an empty list in the final loop.
            var clockEventBreakTable = new Dictionary<int, List<ClockEventBreak>>();
            var clockEventLocationTable = new Dictionary<int, List<ClockEventLocation>>();
            var clockEventAttachmentTable = new Dictionary<int, List<ClockEventAttachment>>();
            var clockEventFaceAttachmentTable = new Dictionary<int, List<ClockEventFaceAttachment>>();
            var clockEventTimeChangeTable = new Dictionary<int, List<ClockEventTimeChange>>();
            var clockExceptionTable = new Dictionary<int, List<ClockException>>();
            var responseTable = new Dictionary<int, List<Response>>();

            // Job and TaskCode map to a single row per id. On a miss, the final loop sets Job or
            // Task to null.
            var jobTable = new Dictionary<int, Job>();
            var taskCodeTable = new Dictionary<int, TaskCode>();

            // If we're getting everything, then don't bother using 'InClause'
            if (getAll)
            {
                // Full-table reads grouped by LocalClockEventId. Rows whose event is not in the
                // list are loaded too, but they are never looked up.
                clockEventBreakTable = _clockEventBreakDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                clockEventLocationTable = _clockEventLocationDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                clockEventAttachmentTable = _clockEventAttachmentDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                clockEventFaceAttachmentTable = _clockEventFaceAttachmentDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                clockEventTimeChangeTable = _clockEventTimeChangeDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                clockExceptionTable = _clockExceptionDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);
                responseTable = _responseDataAccess.Get().ToSafeDictionaryOfLists(_ => _.LocalClockEventId);

                // The lookup tables are read with GetBase, whereas the child tables above go
                // through Get.
                jobTable = _jobDataAccess.GetBase().ToNullSafeDictionary(_ => _.JobId);
                taskCodeTable = _taskCodeDataAccess.GetBase().ToNullSafeDictionary(_ => _.TaskId);
            }
            else
            {
                // Compile list of ids
                var localClockEventIdHashSet = clockEventList.Select(_ => _.LocalId).ToHashSet();

                // The set is empty only when the event list is empty. In that case every child
                // lookup stays empty and each event ends up with empty lists.
                if (!localClockEventIdHashSet.IsNullOrEmpty())
                {
                    // Only use InClause in the case where the incoming list is smaller than the allowed cap
                    bool useInClause = localClockEventIdHashSet.Count < _clockEventBreakDataAccess.InClauseLimit();
                    // One threshold, read from the break data access, picks the strategy for all
                    // seven child tables. Example: if InClauseLimit() returns N, then N-1 distinct
                    // ids query with Contains on the set, while N ids read the whole table and
                    // filter in memory, because the test is strict less-than. Both branches give
                    // the same grouping.
                    clockEventBreakTable = useInClause
                        ? _clockEventBreakDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockEventBreakDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    // Same id-filtered or full-table choice as for breaks, reusing the flag
                    // computed above.
                    clockEventLocationTable = useInClause
                        ? _clockEventLocationDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockEventLocationDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    clockEventAttachmentTable = useInClause
                        ? _clockEventAttachmentDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockEventAttachmentDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    clockEventFaceAttachmentTable = useInClause
                        ? _clockEventFaceAttachmentDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockEventFaceAttachmentDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    clockEventTimeChangeTable = useInClause
                        ? _clockEventTimeChangeDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockEventTimeChangeDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    clockExceptionTable = useInClause
                        ? _clockExceptionDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _clockExceptionDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                    // Attestation responses follow the same pattern and end up in
                    // AttestationResponses on each event.
                    responseTable = useInClause
                        ? _responseDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                        : _responseDataAccess.Get().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);
                }

                // Compile a list of JobIds and get the individual Job records
                var jobIdHashSet = clockEventList.Select(_ => _.JobId).ToHashSet();

                if (!jobIdHashSet.IsNullOrEmpty())
                {
                    // Jobs use their own data access's limit. The full-table fallback uses LINQ
                    // ToDictionary, which throws ArgumentException if two stored Job rows share a
                    // JobId. The filtered branch goes through ToNullSafeDictionary instead.
                    jobTable = jobIdHashSet.Count < _jobDataAccess.InClauseLimit()
                        ? _jobDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeDictionary(_ => _.JobId)
                        : _jobDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToDictionary(_ => _.JobId);
                }

                // Compile a list of TaskIds and get the individual TaskCode records
                var taskIdHashSet = clockEventList.Select(_ => _.TaskId).ToHashSet();

                if (!taskIdHashSet.IsNullOrEmpty())
                {
                    // TaskCodes use the same approach, with their own limit and the same
                    // ToDictionary behaviour on a repeated TaskId in the fallback.
                    taskCodeTable = taskIdHashSet.Count < _taskCodeDataAccess.InClauseLimit()
                        ? _taskCodeDataAccess.GetBase(_ => taskIdHashSet.Contains(_.TaskId)).ToNullSafeDictionary(_ => _.TaskId)
                        : _taskCodeDataAccess.GetBase().EmptyIfNull().Where(a => taskIdHashSet.Contains(a.TaskId)).ToDictionary(_ => _.TaskId);
                }
            }

            // Assigns from the prebuilt lookups, so no query runs per event here. The List found
            // in a lookup is assigned as-is, so the event and the lookup share that instance.
            // Example: an event with LocalId 7 and no stored breaks gets a new empty List for
            // Breaks.
            foreach (var clockEvent in clockEventList)
            {
                clockEvent.Breaks = clockEventBreakTable.TryGetValue(clockEvent.LocalId, out List<ClockEventBreak> breakList) ? breakList : new List<ClockEventBreak>();
                clockEvent.Locations = clockEventLocationTable.TryGetValue(clockEvent.LocalId, out List<ClockEventLocation> locationList) ? locationList : new List<ClockEventLocation>();
                clockEvent.Attachments = clockEventAttachmentTable.TryGetValue(clockEvent.LocalId, out List<ClockEventAttachment> attachmentList) ? attachmentList : new List<ClockEventAttachment>();
                clockEvent.FaceAttachments = clockEventFaceAttachmentTable.TryGetValue(clockEvent.LocalId, out List<ClockEventFaceAttachment> faceAttachmentList) ? faceAttachmentList : new List<ClockEventFaceAttachment>();
                clockEvent.TimeChanges = clockEventTimeChangeTable.TryGetValue(clockEvent.LocalId, out List<ClockEventTimeChange> timeChangeList) ? timeChangeList : new List<ClockEventTimeChange>();
                clockEvent.Exceptions = clockExceptionTable.TryGetValue(clockEvent.LocalId, out List<ClockException> exceptionList) ? exceptionList : new List<ClockException>();
                clockEvent.AttestationResponses = responseTable.TryGetValue(clockEvent.LocalId, out List<Response> responseList) ? responseList : new List<Response>();
                clockEvent.Job = jobTable.TryGetValue(clockEvent.JobId, out Job job) ? job : null;
                clockEvent.Task = taskCodeTable.TryGetValue(clockEvent.TaskId, out TaskCode taskCode) ? taskCode : null;

                // Each event is handed out as soon as it is filled. If the caller stops
                // enumerating early, the remaining events are never filled.
                yield return clockEvent;
            }
        }

        /// <summary>
        /// Upserts the events, then syncs every child table. Phase one splits events into inserts,
        /// updates and skips by comparing with stored rows. Phase two stamps each event's LocalId
        /// on its children and gathers them by event. Phase three diffs each child table per event
        /// and applies the inserts, updates and deletes. Returns only the count of event rows
        /// written.
        /// </summary>
        private int SaveAllChildData(IEnumerable<ClockEvent> clockEventList)
        {
            // Counts only the values returned by base.InsertAll and base.UpdateAll. Child writes
            // never add to it.
            int clockEventCount = 0;
            var clockEventBreakTable = new Dictionary<int, List<ClockEventBreak>>();
            var clockEventLocationTable = new Dictionary<int, List<ClockEventLocation>>();
            var clockEventAttachmentTable = new Dictionary<int, List<ClockEventAttachment>>();
            var clockEventFaceAttachmentTable = new Dictionary<int, List<ClockEventFaceAttachment>>();
            // Each of these tables maps an event LocalId to the incoming child collection that
            // will be diffed against the stored rows for that event.
            var clockEventTimeChangeTable = new Dictionary<int, IReadOnlyCollection<ClockEventTimeChange>>();
            var clockExceptionTable = new Dictionary<int, List<ClockException>>();
            var responseTable = new Dictionary<int, IReadOnlyCollection<Response>>();

            if (!clockEventList.IsNullOrEmpty())
            {
                // Stored event rows keyed by LocalId, read with GetBase so that no children are
                // loaded. They are the reference for choosing between insert, update and skip.
                Dictionary<int, ClockEvent> clockEventDictionary = new Dictionary<int, ClockEvent>();

                // Try to find some existing records
                var localIdHashSet = clockEventList.Select(_ => _.LocalId).ToHashSet();

                if (!localIdHashSet.IsNullOrEmpty())
                {
                    // The limit for the event table is read from the break data access. The
                    // full-table fallback uses ToDictionary, which throws ArgumentException if a
                    // LocalId repeats among the stored rows.
                    clockEventDictionary = localIdHashSet.Count < _clockEventBreakDataAccess.InClauseLimit()
                        ? GetBase(_ => localIdHashSet.Contains(_.LocalId)).ToNullSafeDictionary(_ => _.LocalId)
                        : GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalId)).ToDictionary(_ => _.LocalId);
                }

                // Make inserts and updates
                var insertList = new List<ClockEvent>();
                var updateList = new List<ClockEvent>();

                foreach (var clockEvent in clockEventList)
                {
                    // Kept as a local because the dedupe lookup below can replace it with the
                    // LocalId of a stored row.
                    var localId = clockEvent.LocalId;

                    // A LocalId of 0 means the event is not yet tied to a stored row. Before
                    // inserting it, a stored row matching on EmployeeId, Start, JobId and TaskId
                    // is looked up, so a second unsaved event with the same four values reuses
                    // that row instead of adding another.
                    if (localId == 0)
                    {
                        // Before inserting, queue up a check for an existing record.
                        // If one is found, assign the LocalId of the existing DB record.
                        var existingQueue = base.Get(_ =>
                                    _.EmployeeId == clockEvent.EmployeeId &&
                                    _.Start == clockEvent.Start &&
                                    _.JobId == clockEvent.JobId &&
                                    _.TaskId == clockEvent.TaskId);

                        if (!existingQueue.IsNullOrEmpty())
                        {
                            // Adopts the first match's LocalId on the incoming object and seeds
                            // the dictionary with that row. The compare below then runs against
                            // it, and the children are later stamped with this LocalId.
                            localId = existingQueue.ElementAt(0).LocalId;
                            clockEvent.LocalId = localId;
                            clockEventDictionary[localId] = existingQueue.FirstOrDefault();
                        }
                        else
                        {
                            // No existing record, add it to the insert queue
                            insertList.Add(clockEvent);
                            // With no match, the event is only queued for insert and the compare
                            // step is skipped.
                            continue;
                        }
                    }

                    // Try to get the existing database record
                    if (!clockEventDictionary.TryGetValue(localId, out ClockEvent databaseValue))
                    {
                        // place into insert queue
                        insertList.Add(clockEvent);
                        // A nonzero LocalId that has no stored row is also inserted, with that
                        // LocalId still set on the object.
                        continue;
                    }

                    // There is an existing database value; check to see if they are the same
                    if (clockEvent.AreDifferent(databaseValue))
                    {
                        // Update the ModifiedDate
                        clockEvent.UpdatedDate = DateTime.UtcNow;
                        // Only events that differ from their stored row get a new UTC UpdatedDate
                        // and join the update list; identical ones are skipped. UpdatedDate is set
                        // after the comparison, so the new timestamp cannot itself make an event
                        // look different.
                        updateList.Add(clockEvent);
                    }
                }

                // Perform inserts and updates
                if (!insertList.IsNullOrEmpty())
                {
                    // Inserts and updates run before the child loop because that loop reads each
                    // event's LocalId. Children of a new event are stamped with whatever LocalId
                    // the insert left on it.
                    clockEventCount += base.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    clockEventCount += base.UpdateAll(updateList);
                }

                // Walks every incoming event, including unchanged ones that were skipped, so child
                // lists are synced even when the event row itself was not written.
                foreach (var item in clockEventList)
                {
                    var localClockEventId = item.LocalId;

                    // Handle Breaks
                    if (!item.Breaks.IsNullOrEmpty())
                    {
                        // Only non-empty lists are stamped and queued. An event passed with empty
                        // or null Breaks never enters the table, so its stored breaks are left
                        // alone rather than deleted. The same holds for each child type below.
                        foreach (var childItem in item.Breaks)
                        {
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        // If two incoming events share a LocalId, the later event's list replaces
                        // the earlier one in the table.
                        clockEventBreakTable[localClockEventId] = item.Breaks;
                    }

                    // Handle Locations
                    if (!item.Locations.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.Locations)
                        {
                            // Stamping rewrites LocalClockEventId on each location object, so a
                            // location moved between events in memory is saved under its new
                            // event.
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        clockEventLocationTable[localClockEventId] = item.Locations;
                    }

                    // Handle Attachments
                    if (!item.Attachments.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.Attachments)
                        {
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        clockEventAttachmentTable[localClockEventId] = item.Attachments;
                    }

                    // Handle FaceAttachments
                    if (!item.FaceAttachments.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.FaceAttachments)
                        {
                            // Face attachments are stamped and gathered the same way as the other
                            // child types.
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        clockEventFaceAttachmentTable[localClockEventId] = item.FaceAttachments;
                    }

                    // Handle TimeChanges
                    if (!item.TimeChanges.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.TimeChanges)
                        {
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        // Time changes are stored as an IReadOnlyCollection in their table; the
                        // stamping step is the same.
                        clockEventTimeChangeTable[localClockEventId] = item.TimeChanges;
                    }

                    // Handle Exceptions
                    if (!item.Exceptions.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.Exceptions)
                        {
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        clockExceptionTable[localClockEventId] = item.Exceptions;
                    }

                    // Handle Attestation Responses
                    if (!item.AttestationResponses.IsNullOrEmpty())
                    {
                        foreach (var childItem in item.AttestationResponses)
                        {
                            // Attestation responses are stamped like the others, so a later read
                            // finds them through the same LocalId.
                            childItem.LocalClockEventId = localClockEventId;
                        }

                        responseTable[localClockEventId] = item.AttestationResponses;
                    }
                }
            }

            #region Breaks

            // Breaks are diffed per event: stored rows are grouped by LocalClockEventId, then each
            // incoming list is matched against its stored list by Id.
            if (!clockEventBreakTable.IsNullOrEmpty())
            {
                var incomingClockEventBreakDictionary = clockEventBreakTable;
                var dataAccessClockEventBreak = _clockEventBreakDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockEventBreakTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                // This id set equals the table's keys, because every child was stamped with its
                // key above. The limit check and fallback match those in the read path.
                var clockEventBreakDictionary = localClockEventIdHashSet.Count < dataAccessClockEventBreak.InClauseLimit()
                    ? dataAccessClockEventBreak.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventBreak.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockEventBreak>();
                var updateList = new List<ClockEventBreak>();
                var deleteList = new List<ClockEventBreak>();

                foreach (var incomingItem in incomingClockEventBreakDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockEventBreakDictionary.TryGetValue(localClockEventId, out List<ClockEventBreak> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        // The event has no stored breaks, so every incoming break is inserted and
                        // no delete or update check is needed.
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    // Example: stored Ids {1, 2} and incoming Ids {2, 3}. Break 3 is inserted,
                    // break 1 is deleted, and break 2 is updated only if AreDifferent reports a
                    // change.
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        // The insert list includes incoming breaks with duplicate Ids, because
                        // only the lookup set removes duplicates, not the incoming list.
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        // Deletion is decided by absence. A stored break whose Id is missing from
                        // a non-empty incoming list for the same event is removed.
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    // ToDictionary throws ArgumentException if the stored list repeats an Id. An
                    // incoming break whose Id has no stored row yields false here, since it is
                    // already queued for insert.
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out ClockEventBreak record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    // Writes run in the order inserts, updates, deletes. The counts these calls
                    // return are discarded.
                    dataAccessClockEventBreak.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventBreak.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventBreak.DeleteAll(deleteList);
                }
            }

            #endregion Breaks

            #region Locations

            // Locations use the same three-way diff as breaks, but they are matched on each
            // location's LocalId rather than Id, unlike the other child types.
            if (!clockEventLocationTable.IsNullOrEmpty())
            {
                var incomingClockEventLocationDictionary = clockEventLocationTable;
                var dataAccessClockEventLocation = _clockEventLocationDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockEventLocationTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var clockEventLocationDictionary = localClockEventIdHashSet.Count < dataAccessClockEventLocation.InClauseLimit()
                    ? dataAccessClockEventLocation.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventLocation.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockEventLocation>();
                var updateList = new List<ClockEventLocation>();
                var deleteList = new List<ClockEventLocation>();

                foreach (var incomingItem in incomingClockEventLocationDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockEventLocationDictionary.TryGetValue(localClockEventId, out List<ClockEventLocation> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.LocalId).ToHashSet();
                    // Example: stored LocalIds {4, 5} and incoming {5, 6}. Location 6 is inserted,
                    // location 4 is deleted, and location 5 is updated if AreDifferent reports a
                    // change.
                    var databaseIdHashSet = databaseList.Select(a => a.LocalId).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.LocalId));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.LocalId));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.LocalId);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.LocalId, out ClockEventLocation record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessClockEventLocation.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventLocation.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventLocation.DeleteAll(deleteList);
                }
            }

            #endregion Locations

            #region Attachments

            // Attachments use the same diff as breaks, matched on Id.
            if (!clockEventAttachmentTable.IsNullOrEmpty())
            {
                var incomingClockEventAttachmentDictionary = clockEventAttachmentTable;
                var dataAccessClockEventAttachment = _clockEventAttachmentDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockEventAttachmentTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var clockEventAttachmentDictionary = localClockEventIdHashSet.Count < dataAccessClockEventAttachment.InClauseLimit()
                    ? dataAccessClockEventAttachment.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventAttachment.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockEventAttachment>();
                var updateList = new List<ClockEventAttachment>();
                var deleteList = new List<ClockEventAttachment>();

                foreach (var incomingItem in incomingClockEventAttachmentDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockEventAttachmentDictionary.TryGetValue(localClockEventId, out List<ClockEventAttachment> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out ClockEventAttachment record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessClockEventAttachment.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventAttachment.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventAttachment.DeleteAll(deleteList);
                }
            }

            #endregion Attachments

            #region FaceAttachments

            // Face attachments use the same diff as breaks, matched on Id.
            if (!clockEventFaceAttachmentTable.IsNullOrEmpty())
            {
                var incomingClockEventFaceAttachmentDictionary = clockEventFaceAttachmentTable;
                var dataAccessClockEventFaceAttachment = _clockEventFaceAttachmentDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockEventFaceAttachmentTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var clockEventFaceAttachmentDictionary = localClockEventIdHashSet.Count < dataAccessClockEventFaceAttachment.InClauseLimit()
                    ? dataAccessClockEventFaceAttachment.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventFaceAttachment.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockEventFaceAttachment>();
                var updateList = new List<ClockEventFaceAttachment>();
                var deleteList = new List<ClockEventFaceAttachment>();

                foreach (var incomingItem in incomingClockEventFaceAttachmentDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockEventFaceAttachmentDictionary.TryGetValue(localClockEventId, out List<ClockEventFaceAttachment> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out ClockEventFaceAttachment record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessClockEventFaceAttachment.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventFaceAttachment.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventFaceAttachment.DeleteAll(deleteList);
                }
            }

            #endregion FaceAttachments

            #region TimeChanges

            // Time changes arrive as IReadOnlyCollection values but go through the same Id-matched
            // diff as breaks.
            if (!clockEventTimeChangeTable.IsNullOrEmpty())
            {
                var incomingClockEventTimeChangeDictionary = clockEventTimeChangeTable;
                var dataAccessClockEventTimeChange = _clockEventTimeChangeDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockEventTimeChangeTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var clockEventTimeChangeDictionary = localClockEventIdHashSet.Count < dataAccessClockEventTimeChange.InClauseLimit()
                    ? dataAccessClockEventTimeChange.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventTimeChange.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockEventTimeChange>();
                var updateList = new List<ClockEventTimeChange>();
                var deleteList = new List<ClockEventTimeChange>();

                foreach (var incomingItem in incomingClockEventTimeChangeDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockEventTimeChangeDictionary.TryGetValue(localClockEventId, out List<ClockEventTimeChange> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out ClockEventTimeChange record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessClockEventTimeChange.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventTimeChange.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventTimeChange.DeleteAll(deleteList);
                }
            }

            #endregion TimeChanges

            #region Exceptions

            // Exceptions use the same Id-matched diff as breaks.
            if (!clockExceptionTable.IsNullOrEmpty())
            {
                var incomingClockExceptionDictionary = clockExceptionTable;
                var dataAccessClockEventException = _clockExceptionDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = clockExceptionTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var clockExceptionDictionary = localClockEventIdHashSet.Count < dataAccessClockEventException.InClauseLimit()
                    ? dataAccessClockEventException.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessClockEventException.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<ClockException>();
                var updateList = new List<ClockException>();
                var deleteList = new List<ClockException>();

                foreach (var incomingItem in incomingClockExceptionDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!clockExceptionDictionary.TryGetValue(localClockEventId, out List<ClockException> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out ClockException record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessClockEventException.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessClockEventException.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessClockEventException.DeleteAll(deleteList);
                }
            }

            #endregion Exceptions

            #region Responses

            // Attestation responses use the same Id-matched diff as breaks, so a response dropped
            // from an event's non-empty list is deleted.
            if (!responseTable.IsNullOrEmpty())
            {
                var incomingResponseDictionary = responseTable;
                var dataAccessResponse = _responseDataAccess;

                // Try to get the existing records
                var localClockEventIdHashSet = responseTable.SelectMany(a => a.Value.Select(b => b.LocalClockEventId)).ToHashSet();
                var responseDictionary = localClockEventIdHashSet.Count < dataAccessResponse.InClauseLimit()
                    ? dataAccessResponse.GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId)
                    : dataAccessResponse.GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToSafeDictionaryOfLists(a => a.LocalClockEventId);

                var insertList = new List<Response>();
                var updateList = new List<Response>();
                var deleteList = new List<Response>();

                foreach (var incomingItem in incomingResponseDictionary)
                {
                    var localClockEventId = incomingItem.Key;
                    var incomingList = incomingItem.Value;

                    // Try to get the database list
                    if (!responseDictionary.TryGetValue(localClockEventId, out List<Response> databaseList))
                    {
                        // Place all into insert queue
                        insertList.AddRange(incomingList);
                        continue;
                    }

                    // There is an existing database value; check each record to decide on insert, delete, or update
                    var incomingIdHashSet = incomingList.Select(a => a.Id).ToHashSet();
                    var databaseIdHashSet = databaseList.Select(a => a.Id).ToHashSet();

                    // Insert queue
                    var insertQueue = incomingList.Where(a => !databaseIdHashSet.Contains(a.Id));

                    if (!insertQueue.IsNullOrEmpty())
                    {
                        insertList.AddRange(insertQueue);
                    }

                    // Delete queue
                    var deleteQueue = databaseList.Where(a => !incomingIdHashSet.Contains(a.Id));

                    if (!deleteQueue.IsNullOrEmpty())
                    {
                        deleteList.AddRange(deleteQueue);
                    }

                    // Update queue
                    var existingRecordDictionary = databaseList.ToDictionary(a => a.Id);
                    var updateQueue = incomingList.Where(a => existingRecordDictionary.TryGetValue(a.Id, out Response record) ? record.AreDifferent(a) : false);

                    if (!updateQueue.IsNullOrEmpty())
                    {
                        updateList.AddRange(updateQueue);
                    }
                }

                // Perform Insert/Update/Delete
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccessResponse.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    dataAccessResponse.UpdateAll(updateList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccessResponse.DeleteAll(deleteList);
                }
            }

            #endregion Responses

            // Child inserts, updates and deletes are not included; zero means no event row was
            // inserted or updated.
            return clockEventCount;
        }

        /// <summary>
        /// Deletes the stored children of each listed event from every child table, then the event
        /// rows. Job and TaskCode rows are untouched. Each table is read with GetBase, filtered to
        /// the event LocalIds, so what gets deleted comes from the database, not from the objects
        /// passed in.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<ClockEvent> clockEventList)
        {
            int clockEventCount = 0;

            if (!clockEventList.IsNullOrEmpty())
            {
                // Compile list of ids
                var localIdHashSet = clockEventList.Select(_ => _.LocalId).ToHashSet();

                // The set is empty only when the incoming sequence is, and then nothing is queried
                // or deleted.
                if (!localIdHashSet.IsNullOrEmpty())
                {
                    // Only use InClause in the case where the incoming list is smaller than the allowed cap
                    bool useInClause = localIdHashSet.Count < _clockEventBreakDataAccess.InClauseLimit();
                    // The same strict less-than threshold, read from the break data access, is
                    // applied to every table here, including the event table at the end.
                    var clockEventBreakList = useInClause
                        ? _clockEventBreakDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockEventBreakDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventBreakList.IsNullOrEmpty())
                    {
                        // Only the rows just read are deleted, so the delete covers exactly the
                        // stored children of these events at this moment.
                        _clockEventBreakDataAccess.DeleteAll(clockEventBreakList);
                    }

                    var clockEventLocationList = useInClause
                        ? _clockEventLocationDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockEventLocationDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventLocationList.IsNullOrEmpty())
                    {
                        _clockEventLocationDataAccess.DeleteAll(clockEventLocationList);
                    }

                    var clockEventAttachmentList = useInClause
                        ? _clockEventAttachmentDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockEventAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventAttachmentList.IsNullOrEmpty())
                    {
                        _clockEventAttachmentDataAccess.DeleteAll(clockEventAttachmentList);
                    }

                    var clockEventFaceAttachmentList = useInClause
                        ? _clockEventFaceAttachmentDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockEventFaceAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventFaceAttachmentList.IsNullOrEmpty())
                    {
                        _clockEventFaceAttachmentDataAccess.DeleteAll(clockEventFaceAttachmentList);
                    }

                    var clockEventTimeChangeList = useInClause
                        ? _clockEventTimeChangeDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockEventTimeChangeDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventTimeChangeList.IsNullOrEmpty())
                    {
                        _clockEventTimeChangeDataAccess.DeleteAll(clockEventTimeChangeList);
                    }

                    var clockExceptionList = useInClause
                        ? _clockExceptionDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _clockExceptionDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockExceptionList.IsNullOrEmpty())
                    {
                        _clockExceptionDataAccess.DeleteAll(clockExceptionList);
                    }

                    var clockEventResponseList = useInClause
                        ? _responseDataAccess.GetBase(_ => localIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList()
                        : _responseDataAccess.GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalClockEventId)).ToList();

                    if (!clockEventResponseList.IsNullOrEmpty())
                    {
                        // Attestation responses are the last child table cleared before the event
                        // rows themselves.
                        _responseDataAccess.DeleteAll(clockEventResponseList);
                    }

                    // Base ClockEvent
                    var clockEventBaseList = useInClause
                        ? GetBase(_ => localIdHashSet.Contains(_.LocalId)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => localIdHashSet.Contains(a.LocalId)).ToList();

                    // Event rows are deleted after all their children. An id in the set with no
                    // stored row is simply not found, so the count can be lower than the number of
                    // events passed.
                    if (!clockEventBaseList.IsNullOrEmpty())
                    {
                        clockEventCount += base.DeleteAll(clockEventBaseList);
                    }
                }
            }

            // Counts only deleted event rows; child deletions are not included.
            return clockEventCount;
        }

        #endregion Private Methods
    }
}
