/*
 * Stores JobAttachment rows through the shared SQLite base and keeps each row's linked Attachment
 * in step with it. Reads join the Attachment onto each row by AttachmentId. Every insert and
 * update funnels into SaveAllChildData, which sorts incoming rows into inserts and updates by
 * comparing them with stored rows keyed on AttachmentId, then does the same for the Attachments
 * they carry. Deletes remove the matching Attachments first and then the JobAttachment rows.
 * Returned counts cover only JobAttachment rows, never Attachment rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using System.Diagnostics.CodeAnalysis;

namespace VelraNia.Mobile.Core.Jobs
{
    public class JobAttachmentDataAccess : SharedSQLiteDataAccess<JobAttachment>
    {
        /// <summary>
        /// Used for every Attachment read and write, both when joining children onto JobAttachment
        /// rows and when saving or deleting them.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;

        public JobAttachmentDataAccess(IVelraNiaDatabase db, IDataAccess<Attachment> attachmentDataAccess) : base(db)
        {
            _attachmentDataAccess = attachmentDataAccess;
        }

        public override IEnumerable<JobAttachment> Get()
        {
            // Rows whose Attachment cannot be found are dropped (see GetAllChildData), so this can
            // return fewer rows than the base Get.
            return GetAllChildData(base.Get());
        }

        public override IEnumerable<JobAttachment> Get(Expression<Func<JobAttachment, bool>> predicate)
        {
            return GetAllChildData(base.Get(predicate));
        }

        // This operates assuming that the desired object only has one child record. This method should become something different if
        // a one to many relationship is desired. This is the reason why Get does not use this method.
        public override JobAttachment Find(Expression<Func<JobAttachment, bool>> predicate)
        {
            //Get the core type, and then join the similar objects into the list. SaveAll and DeleteAll should do the same.
            var result = base.Find(predicate);
            // A null from the base Find passes through unchanged; otherwise the row is returned
            // with its Attachment set to whatever the single Find lookup yields.
            return GetChildData(result);
        }

        public override int Insert(JobAttachment jobAttachment)
        {
            if (jobAttachment == null)
                return 0;
            // Insert and Update share the same save path, so inserting a row whose AttachmentId is
            // already stored updates it instead, and an unchanged row writes nothing and returns
            // 0.
            IEnumerable<JobAttachment> jobAttachmentCollection = new List<JobAttachment>() { jobAttachment };
            return SaveAllChildData(jobAttachmentCollection);
        }

        public override int InsertAll(IEnumerable<JobAttachment> jobAttachmentList)
        {
            // A null or empty list returns 0 without touching the database.
            if (jobAttachmentList.IsNullOrEmpty())
                return 0;
            return SaveAllChildData(jobAttachmentList.ToList());
        }

        public override int Update(JobAttachment jobAttachment)
        {
            if (jobAttachment == null)
                return 0;
            IEnumerable<JobAttachment> jobAttachmentCollection = new List<JobAttachment>() { jobAttachment };
            return SaveAllChildData(jobAttachmentCollection);
        }

        public override int UpdateAll(IEnumerable<JobAttachment> jobAttachmentList)
        {
            if (jobAttachmentList.IsNullOrEmpty())
                return 0;
            return SaveAllChildData(jobAttachmentList.ToList());
        }

        public override int Delete(JobAttachment jobAttachment)
        {
            if (jobAttachment == null)
                return 0;
            IEnumerable<JobAttachment> jobAttachmentCollection = new List<JobAttachment>() { jobAttachment };
            return DeleteAllChildData(jobAttachmentCollection);
        }

        public override int DeleteAll(IEnumerable<JobAttachment> jobAttachmentList)
        {
            if (jobAttachmentList.IsNullOrEmpty())
                return 0;
            return DeleteAllChildData(jobAttachmentList.ToList());
        }

        private JobAttachment GetChildData(JobAttachment jobAttachment)
        {
            if (jobAttachment != null)
            {
                // Issues one Attachment query per call, which suits single-row Find but not bulk
                // reads.
                jobAttachment.Attachment = _attachmentDataAccess.Find(_ => _.AttachmentId == jobAttachment.AttachmentId);
            }
            return jobAttachment;
        }

        private IEnumerable<JobAttachment> GetAllChildData(IEnumerable<JobAttachment> jobAttachmentList)
        {
            // The whole Attachment table is loaded into a dictionary once per enumeration; because
            // this is an iterator, that load happens when the caller starts enumerating, not when
            // Get is called.
            var attachmentTable = _attachmentDataAccess.Get().ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);
            foreach (var jobAttachment in jobAttachmentList)
            {
                // A JobAttachment whose AttachmentId has no Attachment entry is silently skipped
                // rather than yielded with a null Attachment.
                if (attachmentTable.TryGetValue(jobAttachment.AttachmentId, out var attachment))
                {
                    jobAttachment.Attachment = attachment;
                    yield return jobAttachment;
                }
            }
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration", Justification = "Done for code readability")]
        private int SaveAllChildData(IEnumerable<JobAttachment> jobAttachmentList)
        {
            var result = 0;
            if (jobAttachmentList.IsNullOrEmpty())
                return result;
            // Null entries are removed and the list materialised so it can be enumerated
            // repeatedly; if only nulls were passed, 0 is returned.
            jobAttachmentList = jobAttachmentList.Where(a => a != null).ToList();
            if (jobAttachmentList.IsNullOrEmpty())
                return result;
            var attachmentList = new Dictionary<Guid, Attachment>();
            if (!jobAttachmentList.IsNullOrEmpty())
            {
                // AttachmentId is the identity used to match incoming rows to stored ones, so two
                // JobAttachments with the same AttachmentId are treated as the same record.
                var existingJobAttachments = base.GetBase().ToNullSafeDictionary(a => a.AttachmentId);
                //Using a local List to reduce the amount of local variables that need to be defined.
                var attachmentInsertList = new List<JobAttachment>();
                //Using a local List to reduce the amount of local variables that need to be defined.
                var attachmentUpdateList = new List<JobAttachment>();
                foreach (var jobAttachment in jobAttachmentList)
                {
                    var attachmentId = jobAttachment.AttachmentId;
                    if (jobAttachment.Attachment != null)
                    {
                        // Dictionary.Add throws if two incoming rows share an AttachmentId and
                        // both carry an Attachment.
                        attachmentList.Add(attachmentId, jobAttachment.Attachment);
                    }
                    // Unmatched rows are inserted, matched rows are updated only when AreDifferent
                    // reports a change, and matched unchanged rows are skipped. For example, one
                    // new, one changed and one identical row give one InsertAll of one row and one
                    // UpdateAll of one row.
                    if (!existingJobAttachments.TryGetValue(attachmentId, out var existingJobAttachment)) // Insert
                    {
                        attachmentInsertList.Add(jobAttachment);
                    }
                    else if (jobAttachment.AreDifferent(existingJobAttachment)) // Update
                    {
                        attachmentUpdateList.Add(jobAttachment);
                    }
                }
                if (!attachmentInsertList.IsNullOrEmpty())
                {
                    // The result is the sum of the counts the base InsertAll and UpdateAll return.
                    result += base.InsertAll(attachmentInsertList);
                }
                if (!attachmentUpdateList.IsNullOrEmpty())
                {
                    result += base.UpdateAll(attachmentUpdateList);
                }
            }

            //Insert the rest of the attachments from the dictionary.
            if (!attachmentList.IsNullOrEmpty())
            {
                var attachmentDictionary = attachmentList;
                var attachmentAccess = _attachmentDataAccess;
                // The same insert-or-update split is repeated for the carried Attachments, matched
                // against all stored Attachments by AttachmentId.
                var existingAttachments = attachmentAccess.GetBase().ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);
                //Using a local List to reduce the amount of local variables that need to be defined.
                var attachmentInsertList = new List<Attachment>();
                //Using a local List to reduce the amount of local variables that need to be defined.
                var attachmentUpdateList = new List<Attachment>();
                foreach (var pair in attachmentDictionary)
                {
                    var attachmentId = pair.Key;
                    var attachment = pair.Value;
                    if (!existingAttachments.TryGetValue(attachmentId, out var existingattachment)) // Insert
                    {
                        attachmentInsertList.Add(attachment);
                    }
                    else if (attachment.AreDifferent(existingattachment)) // Update
                    {
                        attachmentUpdateList.Add(attachment);
                    }
                }
                if (!attachmentInsertList.IsNullOrEmpty())
                {
                    // Counts from the Attachment writes are discarded, so the method's result
                    // reflects only JobAttachment changes.
                    attachmentAccess.InsertAll(attachmentInsertList);
                }
                if (!attachmentUpdateList.IsNullOrEmpty())
                {
                    attachmentAccess.UpdateAll(attachmentUpdateList);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the attachments first, then the job attachments, returning the number of job attachment records deleted.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration", Justification = "Done for code readability")]
        private int DeleteAllChildData(IEnumerable<JobAttachment> jobAttachmentList)
        {
            int result = 0;
            if (!jobAttachmentList.IsNullOrEmpty())
            {
                // Duplicate AttachmentIds in the input collapse to one entry here.
                var attachmentIdHashSet = jobAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    // The comparison is strict, so an ID count equal to the limit takes the slower
                    // path: all rows are loaded and filtered in memory instead of through an
                    // IN-clause query.
                    var isInClauseSafe = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();
                    var attachmentDeleteList = isInClauseSafe
                        ? _attachmentDataAccess.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId))
                            .ToNullSafeList()
                        : _attachmentDataAccess.GetBase()
                            .EmptyIfNull()
                            .Where(a => attachmentIdHashSet.Contains(a.AttachmentId))
                            .ToList();
                    if (!attachmentDeleteList.IsNullOrEmpty())
                    {
                        // Attachments are deleted before their JobAttachment rows, and the count
                        // from this delete is not added to the result.
                        _attachmentDataAccess.DeleteAll(attachmentDeleteList);
                    }
                    // JobAttachment rows are reselected by AttachmentId rather than taken from the
                    // input, so every stored row sharing one of these IDs is deleted, even one not
                    // passed in.
                    var jobAttachmentDeleteList = isInClauseSafe
                        ? GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                        : GetBase()
                            .EmptyIfNull()
                            .Where(a => attachmentIdHashSet.Contains(a.AttachmentId))
                            .ToList();
                    if (!jobAttachmentDeleteList.IsNullOrEmpty())
                    {
                        result += base.DeleteAll(jobAttachmentDeleteList);
                    }
                }
            }
            return result;
        }

    }
}
