/*
 * Stores quote attachment rows in SQLite and keeps the Attachment child of each row in step
 * through a second data access object. Parent and child rows are matched by AttachmentId
 * throughout. Reads fetch parent rows through the base class and then fill in their Attachment.
 * Inserts and updates share one save path that splits the input into new and changed rows and
 * writes parents before children. Deletes go the other way, removing children before parents. Once
 * a set of ids reaches the child store's InClauseLimit, lookups stop using a filtered query and
 * instead load every row, then filter it in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    public class QuoteAttachmentDataAccess : SharedSQLiteDataAccess<QuoteAttachment>
    {
        /// <summary>
        /// The child store for Attachment rows. Its InClauseLimit also decides how id lookups are
        /// issued, both on read and on delete.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;

        public QuoteAttachmentDataAccess(IVelraNiaDatabase db, IDataAccess<Attachment> attachmentDataAccess) : base(db)
        {
            _attachmentDataAccess = attachmentDataAccess;
        }

        /// <summary>
        /// The result is lazy: the attachment lookup runs on first enumeration and again on each
        /// new enumeration. Rows whose attachment is not found are left out, so it can hold fewer
        /// rows than the base query.
        /// </summary>
        public override IEnumerable<QuoteAttachment> Get()
        {
            var quoteAttachmentList = base.Get();
            return GetAllChildData(quoteAttachmentList);
        }

        public override IEnumerable<QuoteAttachment> Get(Expression<Func<QuoteAttachment, bool>> predicate)
        {
            var quoteAttachmentList = base.Get(predicate);
            return GetAllChildData(quoteAttachmentList);
        }
        /// <summary>
        /// Unlike Get, a found row is returned even when no Attachment matches its id. In that case
        /// Attachment gets whatever the child Find returns.
        /// </summary>
        public override QuoteAttachment Find(Expression<Func<QuoteAttachment, bool>> predicate)
        {
            var quoteAttachment = base.Find(predicate);
            return GetChildData(quoteAttachment);
        }

        /// <summary>
        /// Insert and Update both use SaveAllChildData, so either call inserts a row whose
        /// AttachmentId is not stored yet and updates one that is stored and differs. A null
        /// argument returns 0.
        /// </summary>
        public override int Insert(QuoteAttachment quoteAttachment)
        {
            if (quoteAttachment == null)
            {
                return 0;
            }

            var quoteAttachmentList = new List<QuoteAttachment>() { quoteAttachment };
            return SaveAllChildData(quoteAttachmentList);
        }
        /// <summary>
        /// A null or empty input returns 0 without touching storage. Otherwise the count covers
        /// only quote attachment rows, not attachments.
        /// </summary>
        public override int InsertAll(IEnumerable<QuoteAttachment> quoteAttachmentIEnumerable)
        {
            if (quoteAttachmentIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var quoteAttachmentList = quoteAttachmentIEnumerable.ToList();
            return SaveAllChildData(quoteAttachmentList);
        }

        public override int Update(QuoteAttachment quoteAttachment)
        {
            if (quoteAttachment == null)
            {
                return 0;
            }

            var quoteAttachmentList = new List<QuoteAttachment>() { quoteAttachment };
            return SaveAllChildData(quoteAttachmentList);
        }
        public override int UpdateAll(IEnumerable<QuoteAttachment> quoteAttachmentIEnumerable)
        {
            if (quoteAttachmentIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var quoteAttachmentList = quoteAttachmentIEnumerable.ToList();
            return SaveAllChildData(quoteAttachmentList);
        }

        /// <summary>
        /// Rows to delete are fetched again by AttachmentId. Any stored row sharing that id is
        /// removed, along with its Attachment, not only the instance passed in.
        /// </summary>
        public override int Delete(QuoteAttachment quoteAttachment)
        {
            if (quoteAttachment == null)
            {
                return 0;
            }

            var quoteAttachmentList = new List<QuoteAttachment>() { quoteAttachment };
            return DeleteAllChildData(quoteAttachmentList);
        }
        public override int DeleteAll(IEnumerable<QuoteAttachment> quoteAttachmentList)
        {
            if (quoteAttachmentList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(quoteAttachmentList.ToList());
        }

        /// <summary>
        /// Fills in one row's Attachment by AttachmentId. A null row is passed back unchanged.
        /// </summary>
        private QuoteAttachment GetChildData(QuoteAttachment quoteAttachment)
        {
            if (quoteAttachment != null)
            {
                quoteAttachment.Attachment = _attachmentDataAccess.Find(_ => _.AttachmentId == quoteAttachment.AttachmentId);
            }

            return quoteAttachment;
        }
        /// <summary>
        /// Collects the distinct attachment ids, loads the matching attachments in one pass, and
        /// joins them back onto the rows.
        /// </summary>
        private IEnumerable<QuoteAttachment> GetAllChildData(IEnumerable<QuoteAttachment> quoteAttachmentList)
        {
            // Get list of child ids from the parent list
            var attachmentIdHashSet = quoteAttachmentList.Select(a => a.AttachmentId).ToHashSet();

            // If number of ids is less than inClauseCount, make one query using the Where(a => HashSet.Contains(a.Id)) predicate
            // Otherwise, if the number of ids is greater than inClauseCount, load from a dictionary of all items(filtered by HashSet.Contains)
            var inClauseOutsideLimit = attachmentIdHashSet.Count >= _attachmentDataAccess.InClauseLimit();
            // Example with a limit of 500: 3 ids give one query filtered by Contains, while 500 or
            // more ids load all attachments and filter them in memory.
            var attachmentDictionary = !inClauseOutsideLimit ?
                                        _attachmentDataAccess.Get(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeDictionary(a => a.AttachmentId) :
                                        _attachmentDataAccess.Get().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToDictionary(a => a.AttachmentId);

            // A row with no loaded attachment is skipped rather than yielded with a null child.
            foreach (var quoteAttachment in quoteAttachmentList)
            {
                if (attachmentDictionary.TryGetValue(quoteAttachment.AttachmentId, out var attachment))
                {
                    quoteAttachment.Attachment = attachment;
                    yield return quoteAttachment;
                }
            }
        }

        /// <summary>
        /// Returns only the number of quote attachment rows inserted or updated. Attachment writes
        /// are not counted.
        /// </summary>
        private int SaveAllChildData(IEnumerable<QuoteAttachment> quoteAttachmentList)
        {
            var rowsAffected = 0;

            var attachmentDictionary = new Dictionary<Guid, Attachment>();
            if (!quoteAttachmentList.IsNullOrEmpty())
            {
                // Stored rows are keyed by AttachmentId, so an incoming row matches by attachment,
                // not by Id.
                var existingQuoteAttachmentDictionary = GetBase().ToNullSafeDictionary(a => a.AttachmentId);
                var newQuoteAttachmentList = new List<QuoteAttachment>();
                var updatedQuoteAttachmentList = new List<QuoteAttachment>();

                var uniqueQuoteAttachmentIdHashSet = new HashSet<Guid>();
                foreach (var quoteAttachment in quoteAttachmentList)
                {
                    var quoteAttachmentId = quoteAttachment.AttachmentId;
                    // Only the first non-null Attachment per id is queued. Trace: row A (id X, no
                    // Attachment) marks X as new, so a later row B with id X and an Attachment
                    // contributes nothing.
                    if (quoteAttachment.Attachment != null && !attachmentDictionary.ContainsKey(quoteAttachmentId) && !uniqueQuoteAttachmentIdHashSet.Contains(quoteAttachmentId))
                    {
                        attachmentDictionary.Add(quoteAttachmentId, quoteAttachment.Attachment);
                    }

                    // An id not yet stored is inserted once, and later repeats in the input are
                    // ignored. A stored id is queued for update only when AreDifferent reports a
                    // change, and a repeated stored id can be queued more than once.
                    if (!existingQuoteAttachmentDictionary.TryGetValue(quoteAttachmentId, out var existingQuoteAttachment))
                    {
                        if (!uniqueQuoteAttachmentIdHashSet.Contains(quoteAttachmentId))
                        {
                            uniqueQuoteAttachmentIdHashSet.Add(quoteAttachmentId);
                            newQuoteAttachmentList.Add(quoteAttachment);
                        }
                    }
                    else if (quoteAttachment.AreDifferent(existingQuoteAttachment))
                    {
                        updatedQuoteAttachmentList.Add(quoteAttachment);
                    }
                }

                // New rows are inserted before changed rows are updated, and both counts are
                // summed.
                if (!newQuoteAttachmentList.IsNullOrEmpty())
                {
                    rowsAffected += base.InsertAll(newQuoteAttachmentList);
                }
                if (!updatedQuoteAttachmentList.IsNullOrEmpty())
                {
                    rowsAffected += base.UpdateAll(updatedQuoteAttachmentList);
                }
            }

            // Attachments are written only after the parent rows, using the same split into new
            // and changed.
            if (!attachmentDictionary.IsNullOrEmpty())
            {
                 // Loads every stored attachment once and compares in memory, so the cost grows
                 // with the whole table, not with the input.
                 var existingAttachmentDictionary = _attachmentDataAccess.GetBase().ToSafeDictionaryFirstOrDefault(attachment => attachment.AttachmentId);
                 var newAttachmentList = new List<Attachment>();
                 var updatedAttachmentList = new List<Attachment>();

                 foreach (var kvp in attachmentDictionary)
                 {
                     var id = kvp.Key;
                     var newAttachment = kvp.Value;

                     if (!existingAttachmentDictionary.TryGetValue(id, out var existingAttachment))
                     {
                         newAttachmentList.Add(newAttachment);
                     }
                     else if (newAttachment.AreDifferent(existingAttachment))
                     {
                         updatedAttachmentList.Add(newAttachment);
                     }
                 }

                 if (!newAttachmentList.IsNullOrEmpty())
                 {
                     _attachmentDataAccess.InsertAll(newAttachmentList);
                 }
                 if (!updatedAttachmentList.IsNullOrEmpty())
                 {
                     _attachmentDataAccess.UpdateAll(updatedAttachmentList);
                 }
             }

            return rowsAffected;
        }
        /// <summary>
        /// Deletes the attachments first and then the parent rows. The result counts parent rows
        /// only.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<QuoteAttachment> quoteAttachmentList)
        {
            var rowsAffected = 0;

            if (!quoteAttachmentList.IsNullOrEmpty())
            {
                // Get list of child ids from the parent list
                var attachmentIdHashSet = quoteAttachmentList.Select(a => a.AttachmentId).ToHashSet();

                if (!attachmentIdHashSet.IsNullOrEmpty())
                {
                    // Uses the same rule as reads: at or above InClauseLimit, every row is loaded
                    // and then filtered in memory.
                    var inClauseOutsideLimit = attachmentIdHashSet.Count >= _attachmentDataAccess.InClauseLimit();

                    // Delete child data for given Ids
                    var childDataToDeleteList = !inClauseOutsideLimit ?
                        _attachmentDataAccess.GetBase(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToNullSafeList() :
                        _attachmentDataAccess.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();

                    if (!childDataToDeleteList.IsNullOrEmpty())
                    {
                        _attachmentDataAccess.DeleteAll(childDataToDeleteList);
                    }

                    // Delete parent data
                    var parentDataToDeleteList = !inClauseOutsideLimit ?
                        GetBase(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToNullSafeList() :
                        GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();

                    if (!parentDataToDeleteList.IsNullOrEmpty())
                    {
                        rowsAffected += base.DeleteAll(parentDataToDeleteList);
                    }
                }
            }

            return rowsAffected;
        }
    }
}
