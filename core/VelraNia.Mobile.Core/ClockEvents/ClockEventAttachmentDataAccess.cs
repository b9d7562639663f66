/*
 * Stores the link rows between clock events and attachments, and keeps each row's Attachment
 * object in step with a second store reached through the injected attachment data access. Reads
 * load link rows from the base class and then fill in Attachment, in bulk for lists and one at a
 * time for Find. Insert, Update and their list forms all go through one save routine. It sorts
 * rows into inserts and updates by Id and then upserts the attached Attachment objects. Deletes
 * remove the matching attachments first and then every link row that points at them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Core.ClockEvents
{
    public class ClockEventAttachmentDataAccess : SharedSQLiteDataAccess<ClockEventAttachment>
    {
        /// <summary>
        /// Store for Attachment rows; the reads, saves and deletes in this class touch it as well
        /// as the link table.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;

        public ClockEventAttachmentDataAccess(IVelraNiaDatabase db, IDataAccess<Attachment> attachmentDataAccess) : base(db)
        {
            _attachmentDataAccess = attachmentDataAccess;
        }

        /// <summary>
        /// Passes getAll so the join reads the whole attachment table once instead of building an
        /// id set from the link rows.
        /// </summary>
        public override IEnumerable<ClockEventAttachment> Get()
        {
            var clockEventAttachmentList = base.Get();
            // The result is lazy: the attachment lookup runs only when the caller enumerates, and
            // link rows whose attachment is not found are left out of the output.
            return GetAllChildData(clockEventAttachmentList, getAll: true);
        }

        public override IEnumerable<ClockEventAttachment> Get(Expression<Func<ClockEventAttachment, bool>> predicate)
        {
            // Materialised because GetAllChildData walks the list twice, once to collect
            // AttachmentIds and once to attach and yield.
            var clockEventAttachmentList = base.Get(predicate).ToList();
            return GetAllChildData(clockEventAttachmentList);
        }

        public override ClockEventAttachment Find(Expression<Func<ClockEventAttachment, bool>> predicate)
        {
            var clockEventAttachment = base.Find(predicate);
            // Unlike the list reads, the row is returned even when no attachment matches;
            // Attachment is then whatever the attachment store's Find gives back.
            return GetChildData(clockEventAttachment);
        }

        /// <summary>
        /// Insert and Update share one path that checks stored Ids. Inserting a row whose Id
        /// already exists therefore updates it if it differs, and counts 0 if it is identical.
        /// </summary>
        public override int Insert(ClockEventAttachment clockEventAttachment)
        {
            if (clockEventAttachment == null)
            {
                return 0;
            }

            var clockEventAttachmentList = new List<ClockEventAttachment>() { clockEventAttachment };
            return SaveAllChildData(clockEventAttachmentList);
        }

        public override int InsertAll(IEnumerable<ClockEventAttachment> clockEventAttachmentList)
        {
            if (clockEventAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            // Copied to a list because SaveAllChildData enumerates it several times.
            return SaveAllChildData(clockEventAttachmentList.ToList());
        }

        public override int Update(ClockEventAttachment clockEventAttachment)
        {
            if (clockEventAttachment == null)
            {
                return 0;
            }
            
            var clockEventAttachmentList = new List<ClockEventAttachment>() { clockEventAttachment };
            return SaveAllChildData(clockEventAttachmentList);
        }

        public override int UpdateAll(IEnumerable<ClockEventAttachment> clockEventAttachmentList)
        {
            if (clockEventAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(clockEventAttachmentList.ToList());
        }

        /// <summary>
        /// Deleting one row can remove more than that row; see DeleteAllChildData.
        /// </summary>
        public override int Delete(ClockEventAttachment clockEventAttachment)
        {
            if (clockEventAttachment == null)
            {
                return 0;
            }

            var clockEventAttachmentList = new List<ClockEventAttachment>() { clockEventAttachment };
            return DeleteAllChildData(clockEventAttachmentList);
        }

        public override int DeleteAll(IEnumerable<ClockEventAttachment> clockEventAttachmentList)
        {
            if (clockEventAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(clockEventAttachmentList);
        }

        private ClockEventAttachment GetChildData(ClockEventAttachment clockEventAttachment)
        {
            if (clockEventAttachment != null)
            {
                clockEventAttachment.Attachment = _attachmentDataAccess.Find(_ => _.AttachmentId == clockEventAttachment.AttachmentId);
            }

            return clockEventAttachment;
        }

        /// <summary>
        /// Builds an AttachmentId to Attachment table and yields each input row whose attachment is
        /// in it, so the output can be shorter than the input.
        /// </summary>
        private IEnumerable<ClockEventAttachment> GetAllChildData(IEnumerable<ClockEventAttachment> clockEventAttachmentList, bool getAll = false)
        {
            var attachmentTable = new Dictionary<Guid, Attachment>();
            if (getAll)
            {
                attachmentTable = _attachmentDataAccess.GetBase().ToNullSafeDictionary(a => a.AttachmentId);
            }
            else
            {
                var attachmentIdHashSet = clockEventAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    // Below the attachment store's InClauseLimit the ids go into the query
                    // predicate; at or above it the whole attachment table is read and filtered in
                    // memory. With a limit of 900, for example, 899 ids use the predicate and 900
                    // use the full read.
                    var useInClause = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();
                    attachmentTable = useInClause ? _attachmentDataAccess.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId) : _attachmentDataAccess.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToDictionary(a => a.AttachmentId);
                }
            }

            foreach (var clockEventAttachment in clockEventAttachmentList)
            {
                if (attachmentTable.TryGetValue(clockEventAttachment.AttachmentId, out Attachment attachment))
                {
                    clockEventAttachment.Attachment = attachment;
                    yield return clockEventAttachment;
                }
            }
        }

        /// <summary>
        /// Returns the number of link rows inserted plus updated, as reported by the base class;
        /// attachment inserts, updates and deletes are not counted.
        /// </summary>
        private int SaveAllChildData(IEnumerable<ClockEventAttachment> clockEventAttachmentList)
        {
            var resultCount = 0;
            var attachmentTable = new Dictionary<Guid, Attachment>();

            if (!clockEventAttachmentList.IsNullOrEmpty())
            {
                // 1. Save clock event attachments
                var idHashSet = clockEventAttachmentList.Select(a => a.Id).ToHashSet();

                // The size limit comes from the attachment store, although this query runs on the
                // link table.
                var useInClause = idHashSet.Count < _attachmentDataAccess.InClauseLimit();
                var savedClockEventAttachment = useInClause ? GetBase(_ => idHashSet.Contains(_.Id)).ToNullSafeDictionary(a => a.Id) : GetBase().EmptyIfNull().Where(a => idHashSet.Contains(a.Id)).ToDictionary(a => a.Id);
                var insertClockEventAttachmentList = new List<ClockEventAttachment>();
                var updateClockEventAttachmentList = new List<ClockEventAttachment>();
                var attachmentIdRemoveHashSet = new HashSet<Guid>();
                foreach (var clockEventAttachment in clockEventAttachmentList)
                {
                    if (clockEventAttachment != null)
                    {
                        var id = clockEventAttachment.Id;
                        var attachmentId = clockEventAttachment.AttachmentId;

                        // Only the first Attachment seen for an AttachmentId is kept; later rows
                        // with the same AttachmentId add nothing to step 2.
                        if (clockEventAttachment.Attachment != null && !attachmentTable.ContainsKey(attachmentId))
                        {
                            attachmentTable.Add(attachmentId, clockEventAttachment.Attachment);
                        }

                        // Rows whose Id is not stored are inserted; stored rows are updated only
                        // when AreDifferent reports a change.
                        if (!savedClockEventAttachment.TryGetValue(id, out ClockEventAttachment savedClockEventAttachmentResult))
                        {
                            insertClockEventAttachmentList.Add(clockEventAttachment);
                        }
                        else
                        {
                            if (clockEventAttachment.AreDifferent(savedClockEventAttachmentResult))
                            {
                                updateClockEventAttachmentList.Add(clockEventAttachment);
                                // When an existing row now points at another attachment, the
                                // attachment it used to point at is marked for deletion.
                                if (clockEventAttachment.AttachmentId != savedClockEventAttachmentResult.AttachmentId)
                                {
                                    attachmentIdRemoveHashSet.Add(savedClockEventAttachmentResult.AttachmentId);
                                }
                            }
                        }
                    }
                }

                if (!insertClockEventAttachmentList.IsNullOrEmpty())
                {
                    resultCount += base.InsertAll(insertClockEventAttachmentList);
                }

                if (!updateClockEventAttachmentList.IsNullOrEmpty())
                {
                    resultCount += base.UpdateAll(updateClockEventAttachmentList);
                }

                // The old attachments are removed after the link rows are written and before step
                // 2 saves the new ones.
                if (!attachmentIdRemoveHashSet.IsNullOrEmpty())
                {
                    var attachmentRemoveList = _attachmentDataAccess.Get(_ => attachmentIdRemoveHashSet.Contains(_.AttachmentId)).ToList();
                    _ = _attachmentDataAccess.DeleteAll(attachmentRemoveList);
                }
            }

            // This table is filled only inside step 1, so step 2 runs only when some non-null row
            // carried an Attachment.
            if (!attachmentTable.IsNullOrEmpty())
            {
                var attachmentDataAccess = _attachmentDataAccess;
                // 2. Update Attachments
                var idHashSet = attachmentTable.Select(a => a.Value.AttachmentId).ToHashSet();

                var useInClause = idHashSet.Count < attachmentDataAccess.InClauseLimit();
                // Saved attachments are fetched with the same limit rule. Each collected
                // attachment is then inserted if absent, or updated only if AreDifferent says it
                // changed.
                var savedAttachments = useInClause ? attachmentDataAccess.GetBase(_ => idHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId) : attachmentDataAccess.GetBase().EmptyIfNull().Where(a => idHashSet.Contains(a.AttachmentId)).ToDictionary(a => a.AttachmentId);
                var insertAttachmentList = new List<Attachment>();
                var updateAttachmentList = new List<Attachment>();
                foreach (var kvp in attachmentTable)
                {
                    var attachmentId = kvp.Key;
                    var attachment = kvp.Value;
                    if (!savedAttachments.TryGetValue(attachmentId, out Attachment savedAttachmentResult))
                    {
                        insertAttachmentList.Add(attachment);
                    }
                    else
                    {
                        if (attachment.AreDifferent(savedAttachmentResult))
                        {
                            updateAttachmentList.Add(attachment);
                        }
                    }
                }

                if (!insertAttachmentList.IsNullOrEmpty())
                {
                    _ = attachmentDataAccess.InsertAll(insertAttachmentList);
                }

                if (!updateAttachmentList.IsNullOrEmpty())
                {
                    _ = attachmentDataAccess.UpdateAll(updateAttachmentList);
                }
            }

            return resultCount;
        }

        /// <summary>
        /// Works by AttachmentId, not by row Id. It deletes every attachment the given rows
        /// reference, then every stored link row referencing any of those attachments, including
        /// rows not passed in. For example, passing one row for attachment A when three stored rows
        /// point at A removes A and all three rows. The count covers link rows only.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<ClockEventAttachment> clockEventAttachmentList)
        {
            var resultCount = 0;

            if (!clockEventAttachmentList.IsNullOrEmpty())
            {
                var attachmentIdHashSet = clockEventAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    var useInClause = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();
                    var attachmentList = useInClause ? _attachmentDataAccess.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList() : _attachmentDataAccess.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();
                    if (!attachmentList.IsNullOrEmpty())
                    {
                        // Attachments are deleted first; the link rows are then looked up with the
                        // same limit choice.
                        _ = _attachmentDataAccess.DeleteAll(attachmentList);
                    }

                    var clockEventAttachmentListToDelete = useInClause ? GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList() : GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();
                    if (!clockEventAttachmentListToDelete.IsNullOrEmpty())
                    {
                        resultCount += base.DeleteAll(clockEventAttachmentListToDelete);
                    }
                }
            }

            return resultCount;
        }
    }
}
