/*
 * Reads and writes invoice attachment rows through the shared SQLite base class and keeps each
 * row's Attachment child in step through a second data access keyed by AttachmentId. Reads fetch
 * the rows, then look up and attach their children. Inserts and updates both go through one
 * diffing save that inserts new rows and updates changed ones, then does the same for the
 * children. Deletes remove the matching children first and then the invoice attachment rows.
 * Counts returned by write methods cover invoice attachment rows only, never the child attachment
 * writes.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core
{
    public class InvoiceAttachmentDataAccess : SharedSQLiteDataAccess<InvoiceAttachment>
    {
        /// <summary>
        /// Source and sink for the Attachment children; it also supplies the InClauseLimit value
        /// that decides between a filtered query and a full load filtered in memory.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;

        public InvoiceAttachmentDataAccess(IVelraNiaDatabase db,
            IDataAccess<Attachment> attachmentDataAccess) : base(db)
        {
            _attachmentDataAccess = attachmentDataAccess;
        }
        
        /// <summary>
        /// Returns a lazy sequence, so the child lookup runs only when the result is enumerated,
        /// and rows whose attachment cannot be found are left out.
        /// </summary>
        public override IEnumerable<InvoiceAttachment> Get()
        {
            var invoiceAttachmentIEnumerable = base.Get();

            return GetAllChildData(invoiceAttachmentIEnumerable);
        }

        public override IEnumerable<InvoiceAttachment> Get(System.Linq.Expressions.Expression<System.Func<InvoiceAttachment, bool>> predicate)
        {
            var invoiceAttachmentIEnumerable = base.Get(predicate);

            return GetAllChildData(invoiceAttachmentIEnumerable);
        }

        public override InvoiceAttachment Find(System.Linq.Expressions.Expression<System.Func<InvoiceAttachment, bool>> predicate)
        {
            var invoiceAttachment = base.Find(predicate);

            // A null result from the base passes through unchanged; otherwise Attachment is filled
            // from a single lookup by AttachmentId.
            return GetChildData(invoiceAttachment);
        }
        
        /// <summary>
        /// Insert and Update share the same save path, so inserting a row whose AttachmentId is
        /// already stored updates it when it differs, and updating a new one inserts it.
        /// </summary>
        public override int Insert(InvoiceAttachment invoiceAttachment)
        {
            if (invoiceAttachment == null)
            {
                return 0;
            }

            var invoiceAttachmentList = new List<InvoiceAttachment>() { invoiceAttachment };

            return SaveAllChildData(invoiceAttachmentList);
        }

        public override int InsertAll(IEnumerable<InvoiceAttachment> invoiceAttachmentIEnumerable)
        {
            if (invoiceAttachmentIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            // Materialised once so the save logic can walk it more than once without re-running
            // the source sequence.
            var invoiceAttachmentList = invoiceAttachmentIEnumerable.ToList();

            return SaveAllChildData(invoiceAttachmentList);
        }

        public override int Update(InvoiceAttachment invoiceAttachment)
        {
            if (invoiceAttachment == null)
            {
                return 0;
            }

            var invoiceAttachmentList = new List<InvoiceAttachment>() { invoiceAttachment };

            return SaveAllChildData(invoiceAttachmentList);
        }

        public override int UpdateAll(IEnumerable<InvoiceAttachment> invoiceAttachmentIEnumerable)
        {
            if (invoiceAttachmentIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var invoiceAttachmentList = invoiceAttachmentIEnumerable.ToList();

            return SaveAllChildData(invoiceAttachmentList);
        }

        public override int Delete(InvoiceAttachment invoiceAttachment)
        {
            if (invoiceAttachment == null)
            {
                return 0;
            }

            var invoiceAttachmentList = new List<InvoiceAttachment>() { invoiceAttachment };

            // Goes through the DeleteAll override, so the child attachment is deleted too.
            return DeleteAll(invoiceAttachmentList);
        }

        public override int DeleteAll(IEnumerable<InvoiceAttachment> invoiceAttachmentIEnumerable)
        {
            if (invoiceAttachmentIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var invoiceAttachmentList = invoiceAttachmentIEnumerable.ToList();

            return DeleteAllChildData(invoiceAttachmentList);
        }

        //
        // Helpers
        //

        private InvoiceAttachment GetChildData(InvoiceAttachment invoiceAttachment)
        {
            if (invoiceAttachment != null)
            {
                invoiceAttachment.Attachment = _attachmentDataAccess.Find(_ => _.AttachmentId == invoiceAttachment.AttachmentId);
            }

            return invoiceAttachment;
        }

        private IEnumerable<InvoiceAttachment> GetAllChildData(IEnumerable<InvoiceAttachment> invoiceAttachmentList)
        {
            if (invoiceAttachmentList.IsNullOrEmpty())
            {
                yield break;
            }

            // Distinct ids decide the query: rows for attachments A, A and B give the set {A, B}
            // with a count of 2, and if that is below InClauseLimit one filtered query fetches
            // both; otherwise every attachment is loaded and filtered in memory.
            var attachmentIdHashSet = invoiceAttachmentList.Select(a => a.AttachmentId).ToHashSet();
            var isOptimized = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();

            var attachmentDictionary = isOptimized
                ? _attachmentDataAccess.Get(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId)
                : _attachmentDataAccess.Get().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToDictionary(a => a.AttachmentId);

            foreach (var invoiceAttachment in invoiceAttachmentList)
            {
                // Rows that share an AttachmentId receive the same Attachment instance, and a row
                // with no match is not yielded at all.
                if (attachmentDictionary.TryGetValue(invoiceAttachment.AttachmentId, out var attachment))
                {
                    invoiceAttachment.Attachment = attachment;
                    yield return invoiceAttachment;
                }
            }
        }

        private int SaveAllChildData(IEnumerable<InvoiceAttachment> invoiceAttachmentList)
        {
            var recordsAffected = 0;

            var attachmentTodoDictionary = new Dictionary<System.Guid, Attachment>();

            if (!invoiceAttachmentList.IsNullOrEmpty())
            {
                // Existing rows are matched by AttachmentId, not by Id, so AttachmentId acts as
                // the identity of an invoice attachment when saving.
                var invoiceAttachmentDictionary = base.GetBase().ToNullSafeDictionary(a => a.AttachmentId);

                var todoInvoiceAttachmentList = new List<InvoiceAttachment>();
                var todoUpdateInvoiceAttachmentList = new List<InvoiceAttachment>();

                var todoInvoiceAttachmentHashSet = new HashSet<System.Guid>();

                foreach (var invoiceAttachment in invoiceAttachmentList)
                {
                    var invoiceAttachmentId = invoiceAttachment.AttachmentId;
                    // A child is queued only if no earlier input row with the same AttachmentId
                    // has already queued one or been queued for insert, so a new row without an
                    // Attachment blocks the children of later duplicates of its id.
                    if (invoiceAttachment.Attachment != null && !attachmentTodoDictionary.ContainsKey(invoiceAttachmentId) && !todoInvoiceAttachmentHashSet.Contains(invoiceAttachmentId))
                    {
                        attachmentTodoDictionary.Add(invoiceAttachmentId, invoiceAttachment.Attachment);
                    }

                    if (!invoiceAttachmentDictionary.TryGetValue(invoiceAttachmentId, out var existingInvoiceAttachment))
                    {
                        // A new AttachmentId is inserted once even if it appears several times in
                        // the input; stored rows are instead compared with AreDifferent, and
                        // unchanged ones are skipped.
                        if (!todoInvoiceAttachmentHashSet.Contains(invoiceAttachmentId))
                        {
                            todoInvoiceAttachmentHashSet.Add(invoiceAttachmentId);
                            todoInvoiceAttachmentList.Add(invoiceAttachment);
                        }
                        continue;
                    }

                    if (invoiceAttachment.AreDifferent(existingInvoiceAttachment))
                    {
                        todoUpdateInvoiceAttachmentList.Add(invoiceAttachment);
                        continue;
                    }
                }

                if (!todoInvoiceAttachmentList.IsNullOrEmpty())
                {
                    // For input [X with new id A, Y with stored and unchanged id B], only X is
                    // inserted, and recordsAffected is whatever base.InsertAll reports.
                    recordsAffected += base.InsertAll(todoInvoiceAttachmentList);
                }

                if (!todoUpdateInvoiceAttachmentList.IsNullOrEmpty())
                {
                    recordsAffected += base.UpdateAll(todoUpdateInvoiceAttachmentList);
                }
            }

            if (!attachmentTodoDictionary.IsNullOrEmpty())
            {
                var todoAttachmentDictionary = attachmentTodoDictionary;
                var todoAttachmentDataAccess = _attachmentDataAccess;
                // Children are diffed the same way against every stored attachment keyed by
                // AttachmentId: missing ones are inserted, differing ones are updated and equal
                // ones are left alone.
                var attachmentDictionary = todoAttachmentDataAccess.GetBase().ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);

                var todoAttachmentList = new List<Attachment>();
                var todoUpdateAttachmentList = new List<Attachment>();

                foreach (var todoAttachmentKvp in todoAttachmentDictionary)
                {
                    var attachmentId = todoAttachmentKvp.Key;
                    var todoAttachment = todoAttachmentKvp.Value;

                    if (!attachmentDictionary.TryGetValue(attachmentId, out var attachment))
                    {
                        todoAttachmentList.Add(todoAttachment);
                        continue;
                    }
                    
                    if (todoAttachment.AreDifferent(attachment))
                    {
                        todoUpdateAttachmentList.Add(todoAttachment);
                        continue;
                    }
                }

                if (!todoAttachmentList.IsNullOrEmpty())
                {
                    // The results of the child writes are not added to recordsAffected.
                    todoAttachmentDataAccess.InsertAll(todoAttachmentList);
                }
                    
                if (!todoUpdateAttachmentList.IsNullOrEmpty())
                {
                    todoAttachmentDataAccess.UpdateAll(todoUpdateAttachmentList);
                }
            }

            return recordsAffected;
        }

        private int DeleteAllChildData(IEnumerable<InvoiceAttachment> invoiceAttachmentList)
        {
            var recordsAffected = 0;

            if (!invoiceAttachmentList.IsNullOrEmpty())
            {
                // The same id-count test as the read path chooses between a filtered query and a
                // full load.
                var attachmentIdHashSet = invoiceAttachmentList.Select(a => a.AttachmentId).ToHashSet();

                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    var useAttachmentIdOptimization = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();

                    var attachmentList = useAttachmentIdOptimization
                        ? _attachmentDataAccess.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                        : _attachmentDataAccess.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();

                    if (!attachmentList.IsNullOrEmpty())
                    {
                        // Children go first; the invoice attachment rows are then read back from
                        // storage by AttachmentId, so every stored row that shares an id with an
                        // input row is deleted, not only the instances passed in.
                        _attachmentDataAccess.DeleteAll(attachmentList);
                    }

                    var invoiceAttachmentIdList = useAttachmentIdOptimization
                        ? base.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                        : base.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();

                    if (!invoiceAttachmentIdList.IsNullOrEmpty())
                    {
                        // Only the invoice attachment deletions count toward the returned total.
                        recordsAffected += base.DeleteAll(invoiceAttachmentIdList);
                    }
                }
            }

            return recordsAffected;
        }
    }
}
