/*
 * Keeps each clock event face attachment row and its linked Attachment record in step, on top of a
 * shared SQLite base class. Reads load the rows through the base class and then fill each row's
 * Attachment from a second data access, matched by AttachmentId. Insert and update both run one
 * save routine that decides per row whether to insert or update by comparing against the stored
 * row. That routine also deletes the Attachment a row no longer points to, then inserts or updates
 * the attached Attachment objects. Deletes remove the stored rows' Attachments before the rows
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;


namespace VelraNia.Mobile.Core.ClockEvents
{
    public class ClockEventFaceAttachmentDataAccess : SharedSQLiteDataAccess<ClockEventFaceAttachment>
    {
        /// <summary>
        /// Second store for the Attachment records that rows point to through AttachmentId; every
        /// read, save and delete in this class touches it after or alongside the base table.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;


        public ClockEventFaceAttachmentDataAccess(
            IVelraNiaDatabase db,
            IDataAccess<Attachment> attachmentDataAccess)
            : base(db) 
        {
            this._attachmentDataAccess = attachmentDataAccess;
        }


        #region Public Methods

        /// <summary>
        /// Fetches every row and, through getAll, the whole attachment table, so no id filtering is
        /// done for the lookup.
        /// </summary>
        public override IEnumerable<ClockEventFaceAttachment> Get()
        {
            var list = base.Get();
            // GetAllChildData is an iterator, so attachments are loaded and assigned only when the
            // result is enumerated, and again on each enumeration.
            return GetAllChildData(list, getAll: true);
        }


        public override IEnumerable<ClockEventFaceAttachment> Get(
            System.Linq.Expressions.Expression<Func<ClockEventFaceAttachment, bool>> predicate)
        {
            // Materialised here so that GetAllChildData can read the ids and then walk the same
            // rows without querying twice.
            var list = base.Get(predicate).ToList();
            return GetAllChildData(list);
        }


        public override ClockEventFaceAttachment Find(
            System.Linq.Expressions.Expression<Func<ClockEventFaceAttachment, bool>> predicate)
        {
            // Find returns one row, so its Attachment is fetched with a single query rather than a
            // batch lookup; a null result passes through unchanged.
            var item = base.Find(predicate);
            return GetChildData(item);
        }


        /// <summary>
        /// Insert and Update share SaveAllChildData, which picks insert or update by Id: inserting
        /// a row whose Id is already stored updates it, and updating an unknown Id inserts it.
        /// </summary>
        public override int Insert(ClockEventFaceAttachment clockEventFaceAttachment)
        {
            if (clockEventFaceAttachment == null)
            {
                return 0;
            }

            var list = new List<ClockEventFaceAttachment> { clockEventFaceAttachment };
            return SaveAllChildData(list);
        }


        /// <summary>
        /// An empty list returns 0 without touching the database.
        /// </summary>
        public override int InsertAll(IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList)
        {
            if (clockEventFaceAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(clockEventFaceAttachmentList.ToList());
        }


        public override int Update(ClockEventFaceAttachment clockEventFaceAttachment)
        {
            if (clockEventFaceAttachment == null)
            {
                return 0;
            }

            var list = new List<ClockEventFaceAttachment> { clockEventFaceAttachment };
            return SaveAllChildData(list);
        }


        public override int UpdateAll(IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList)
        {
            if (clockEventFaceAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(clockEventFaceAttachmentList.ToList());
        }


        /// <summary>
        /// Only the row's Id is used; the AttachmentId to delete is read from the stored row, not
        /// from this object.
        /// </summary>
        public override int Delete(ClockEventFaceAttachment clockEventFaceAttachment)
        {
            if (clockEventFaceAttachment == null)
            {
                return 0;
            }

            var list = new List<ClockEventFaceAttachment> { clockEventFaceAttachment };
            return DeleteAllChilData(list);
        }


        public override int DeleteAll(IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList)
        {
            if (clockEventFaceAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChilData(clockEventFaceAttachmentList);
        }

        #endregion


        #region Child Data Methods

        /// <summary>
        /// Fills one row's Attachment in place and returns the same instance.
        /// </summary>
        private ClockEventFaceAttachment GetChildData(ClockEventFaceAttachment clockEventFaceAttachment)
        {
            if (clockEventFaceAttachment != null)
            {
                clockEventFaceAttachment.Attachment = _attachmentDataAccess
                    .Get(_ => _.AttachmentId == clockEventFaceAttachment.AttachmentId).FirstOrDefault();
            }

            return clockEventFaceAttachment;
        }


        /// <summary>
        /// Builds a lookup from AttachmentId to Attachment, then sets each row's Attachment from
        /// it, or to null when the row has no AttachmentId or no match.
        /// </summary>
        private IEnumerable<ClockEventFaceAttachment> GetAllChildData(
            IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList,
            bool getAll = false)
        {
            // get child data
            var attachmentTable = new Dictionary<Guid, Attachment>();
            if (getAll)
            {
                attachmentTable = _attachmentDataAccess.GetBase().ToNullSafeDictionary(a => a.AttachmentId);
            }
            else
            {
                // Duplicate AttachmentIds collapse in the set, so each Attachment is requested
                // once however many rows share it.
                var attachmentIdHashSet = clockEventFaceAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    // Below the limit reported by InClauseLimit the ids go into the query filter;
                    // at or above it the whole attachment table is read and filtered in memory
                    // instead.
                    if (attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit())
                    {
                        attachmentTable = _attachmentDataAccess
                            .GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId);
                    }
                    else
                    {
                        attachmentTable = _attachmentDataAccess
                            .GetBase().EmptyIfNull()
                            .Where(a => attachmentIdHashSet.Contains(a.AttachmentId))
                            .ToDictionary(a => a.AttachmentId);
                    }
                }
            }

            // fill child data
            foreach (var clockEventFaceAttachment in clockEventFaceAttachmentList)
            {
                // Any Attachment the row already carried is overwritten, including with null.
                clockEventFaceAttachment.Attachment = clockEventFaceAttachment.AttachmentId.HasValue && attachmentTable.TryGetValue(clockEventFaceAttachment.AttachmentId.Value, out var attachment)
                    ? attachment
                    : null;

                yield return clockEventFaceAttachment;
            }
        }


        /// <summary>
        /// Returns the number of parent rows inserted plus updated; Attachment inserts, updates and
        /// deletes are not counted.
        /// </summary>
        private int SaveAllChildData(IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList)
        {
            var saveCount = 0;
            var dbAttachmentTable = new Dictionary<Guid, Attachment>();
            if (!clockEventFaceAttachmentList.IsNullOrEmpty())
            {
                // Stored rows are looked up by Id to sort the batch into inserts and updates; null
                // entries are skipped here and in the loop.
                var idHashSet = clockEventFaceAttachmentList.Where(a => a != null).Select(a => a.Id).ToHashSet();
                var dbTable = new Dictionary<int, ClockEventFaceAttachment>();
                if (!idHashSet.IsNullOrEmpty())
                {
                    // The size check uses the attachment store's InClauseLimit, even though this
                    // query reads the parent table.
                    if (idHashSet.Count < _attachmentDataAccess.InClauseLimit())
                    {
                        dbTable = base.GetBase(_ => idHashSet.Contains(_.Id)).ToNullSafeDictionary(a => a.Id);
                    }
                    else
                    {
                        dbTable = base
                            .GetBase().EmptyIfNull()
                            .Where(a => idHashSet.Contains(a.Id))
                            .ToDictionary(a => a.Id);
                    }
                }

                var insertList = new List<ClockEventFaceAttachment>();
                var updateList = new List<ClockEventFaceAttachment>();
                var attachmentIdRemoveHashSet = new HashSet<Guid>();
                foreach (var clockEventFaceAttachment in clockEventFaceAttachmentList)
                {
                    if (clockEventFaceAttachment == null)
                    {
                        continue;
                    }

                    var id = clockEventFaceAttachment.Id;
                    // Dictionary.Add throws if two rows in the batch carry an Attachment under the
                    // same AttachmentId.
                    if (clockEventFaceAttachment.Attachment != null && clockEventFaceAttachment.AttachmentId.HasValue)
                    {
                        dbAttachmentTable.Add(clockEventFaceAttachment.AttachmentId.Value, clockEventFaceAttachment.Attachment);
                    }

                    // Rows with no stored match are inserted, and continue skips the
                    // old-attachment check, as a new row has no previous Attachment to remove.
                    if (!dbTable.TryGetValue(id, out var dbClockEventFaceAttachment))
                    {
                        insertList.Add(clockEventFaceAttachment);
                        continue;
                    }
                    else if (dbClockEventFaceAttachment.AreDifferent(clockEventFaceAttachment))
                    {
                        updateList.Add(clockEventFaceAttachment);
                    }

                    // When the stored AttachmentId differs from the incoming one, the old
                    // Attachment is queued for deletion. Example: stored row 7 points to A and the
                    // incoming row 7 points to B, so A is deleted and B is inserted or updated
                    // below.
                    if (dbClockEventFaceAttachment.AttachmentId.HasValue)
                    {
                        if (dbClockEventFaceAttachment.AttachmentId != clockEventFaceAttachment.AttachmentId)
                        {
                            attachmentIdRemoveHashSet.Add(dbClockEventFaceAttachment.AttachmentId.Value);
                        }
                    }
                }

                // insert
                if (!insertList.IsNullOrEmpty())
                {
                    // Parent rows are written first, then old attachments are removed, then new
                    // attachments are saved.
                    saveCount += base.InsertAll(insertList);
                }

                // update
                if (!updateList.IsNullOrEmpty())
                {
                    saveCount += base.UpdateAll(updateList);
                }

                // delete child data
                if (!attachmentIdRemoveHashSet.IsNullOrEmpty())
                {
                    // The deletion set goes through the attachment store's Get and DeleteAll, not
                    // its base methods.
                    var deleteList = _attachmentDataAccess
                        .Get(_ => attachmentIdRemoveHashSet.Contains(_.AttachmentId)).ToNullSafeList();
                    if (!deleteList.IsNullOrEmpty())
                    {
                        _attachmentDataAccess.DeleteAll(deleteList);
                    }
                }
            }

            // save child data
            if (!dbAttachmentTable.IsNullOrEmpty())
            {
                var newAttachmentTable = dbAttachmentTable;
                var attachmentDataAccess = _attachmentDataAccess;
                // The stored Attachments are looked up by each Attachment's own AttachmentId,
                // while the loop below reads them by the row's AttachmentId key.
                var attachmentIdHashSet = newAttachmentTable.Select(a => a.Value.AttachmentId).ToHashSet();
                var dbAttachmentTable1 = new Dictionary<Guid, Attachment>();
                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    if (attachmentIdHashSet.Count < attachmentDataAccess.InClauseLimit())
                    {
                        dbAttachmentTable1 = attachmentDataAccess
                            .GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId);
                    }
                    else
                    {
                        dbAttachmentTable1 = attachmentDataAccess
                            .GetBase().EmptyIfNull()
                            .Where(a => attachmentIdHashSet.Contains(a.AttachmentId))
                            .ToDictionary(a => a.AttachmentId);
                    }
                }

                var insertList = new List<Attachment>();
                var updateList = new List<Attachment>();
                foreach (var tableEntry in dbAttachmentTable)
                {
                    var att1Id = tableEntry.Key;
                    var att1 = tableEntry.Value;

                    // An Attachment missing from storage is inserted; a stored one is updated only
                    // when AreDifferent reports a change.
                    if (!dbAttachmentTable1.TryGetValue(att1Id, out var dbAtt1))
                    {
                        // insert
                        insertList.Add(att1);
                    }
                    else if (att1.AreDifferent(dbAtt1))
                    {
                        // update
                        updateList.Add(att1);
                    }
                }

                // insert child data
                if (!insertList.IsNullOrEmpty())
                {
                    attachmentDataAccess.InsertAll(insertList);
                }

                // update child data
                if (!updateList.IsNullOrEmpty())
                {
                    attachmentDataAccess.UpdateAll(updateList);
                }
            }

            return saveCount;
        }


        /// <summary>
        /// Returns the number of parent rows deleted as reported by base.DeleteAll; Attachment
        /// deletions are not counted.
        /// </summary>
        private int DeleteAllChilData(IEnumerable<ClockEventFaceAttachment> clockEventFaceAttachmentList)
        {
            var deleteCount = 0;
            if (!clockEventFaceAttachmentList.IsNullOrEmpty())
            {
                var idHashSet = clockEventFaceAttachmentList.Where(a => a != null).Select(a => a.Id).ToHashSet();
                if (!idHashSet.IsNullOrEmpty())
                {
                    // Reloads the stored rows so that deletion uses their current AttachmentIds,
                    // and Ids not found in storage drop out; if none are found nothing is deleted
                    // and 0 is returned.
                    var dbList = idHashSet.Count < _attachmentDataAccess.InClauseLimit()
                        ? base.GetBase(_ => idHashSet.Contains(_.Id)).ToNullSafeList()
                        : base
                            .GetBase().EmptyIfNull()
                            .Where(a => idHashSet.Contains(a.Id))
                            .ToList();
                    if (!dbList.IsNullOrEmpty())
                    {
                        // Rows without an AttachmentId contribute nothing here but are still
                        // deleted below.
                        var attachmentIdHashSet = dbList.Where(a => a.AttachmentId.HasValue).Select(a => a.AttachmentId).ToHashSet();
                        if (!attachmentIdHashSet.IsNullOrEmpty())
                        {
                            var dbAttachmentList1 = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit()
                                ? _attachmentDataAccess
                                    .GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                                : _attachmentDataAccess
                                    .GetBase().EmptyIfNull()
                                    .Where(a => attachmentIdHashSet.Contains(a.AttachmentId))
                                    .ToList();

                            if (!dbAttachmentList1.IsNullOrEmpty())
                            {
                                // Attachments are removed before the rows that point to them.
                                _attachmentDataAccess.DeleteAll(dbAttachmentList1);
                            }
                        }

                        deleteCount += base.DeleteAll(dbList);
                    }
                }
            }

            return deleteCount;
        }

        #endregion
    }
}
