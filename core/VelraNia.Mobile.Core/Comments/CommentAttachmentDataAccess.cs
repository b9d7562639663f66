/*
 * Stores the links between comments and attachments, together with the Attachment object each link
 * carries, on top of a shared SQLite base class. Reads run the base query and then fill in
 * Attachment objects from the injected attachment store, matched by AttachmentId. Every insert and
 * update path goes through SaveAllChildData, which decides for each row whether to insert or
 * update by comparing it with the stored rows, and then does the same for the attached Attachment
 * objects. Deletes remove the matching Attachment rows first and then every link row that shares
 * those AttachmentIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.Comments
{
    /// <summary>
    /// Link rows are matched and deduplicated by AttachmentId alone, so this code treats
    /// AttachmentId as identifying a single link row.
    /// </summary>
    public class CommentAttachmentDataAccess : SharedSQLiteDataAccess<CommentAttachment>
    {
        /// <summary>
        /// Used both to fill in and to save the Attachment child. Its insert, update and delete
        /// counts are discarded, so the row counts this class returns cover link rows only.
        /// </summary>
        private readonly IDataAccess<Attachment> _attachmentDataAccess;
        
        public CommentAttachmentDataAccess(IVelraNiaDatabase db, IDataAccess<Attachment> attachmentDataAccess) : base(db)
        {
            _attachmentDataAccess = attachmentDataAccess;
        }
        
        public override IEnumerable<CommentAttachment> Get()
        {
            var commentAttachmentList = base.Get();
            // Rows whose AttachmentId has no stored Attachment are dropped, so the result can be
            // shorter than what base.Get returned.
            return GetAllChildData(commentAttachmentList);
        }
        
        public override IEnumerable<CommentAttachment> Get(Expression<Func<CommentAttachment, bool>> predicate)
        {
            var commentAttachmentList = base.Get(predicate);
            return GetAllChildData(commentAttachmentList);
        }
        
        public override CommentAttachment Find(Expression<Func<CommentAttachment, bool>> predicate)
        {
            var result = base.Find(predicate);
            // Unlike the list reads, a row is returned even without a matching Attachment, with
            // Attachment set to whatever Find gives back.
            return GetChildData(result);
        }
        
        public override int Insert(CommentAttachment commentAttachment)
        {
            if (commentAttachment == null) { return 0; }
            var list = new List<CommentAttachment> { commentAttachment };
            // Insert and Update share one path, so a row already stored under this AttachmentId is
            // updated instead of inserted, and it is written only when AreDifferent reports a
            // change.
            return SaveAllChildData(list);
        }
        
        public override int InsertAll(IEnumerable<CommentAttachment> commentAttachmentList)
        {
            if (commentAttachmentList.IsNullOrEmpty()) { return 0; }
            // The sequence is materialised here, so SaveAllChildData enumerates a fixed list.
            return SaveAllChildData(commentAttachmentList.ToList());
        }
        
        public override int Update(CommentAttachment commentAttachment)
        {
            if (commentAttachment == null) { return 0; }
            var list = new List<CommentAttachment> { commentAttachment };
            return SaveAllChildData(list);
        }
        
        public override int UpdateAll(IEnumerable<CommentAttachment> commentAttachmentList)
        {
            if (commentAttachmentList.IsNullOrEmpty()) { return 0; }
            return SaveAllChildData(commentAttachmentList.ToList());
        }
        
        public override int Delete(CommentAttachment commentAttachment)
        {
            if (commentAttachment == null) { return 0; }
            var list = new List<CommentAttachment> { commentAttachment };
            // The delete is by AttachmentId, so every stored link row with this AttachmentId is
            // removed, along with its Attachment.
            return DeleteAllChildData(list);
        }
        
        public override int DeleteAll(IEnumerable<CommentAttachment> commentAttachmentList)
        {
            if (commentAttachmentList.IsNullOrEmpty()) { return 0; }
            return DeleteAllChildData(commentAttachmentList);
        }

        private CommentAttachment GetChildData(CommentAttachment commentAttachment)
        {
            if (commentAttachment != null)
            {
                commentAttachment.Attachment = _attachmentDataAccess.Find(_ => _.AttachmentId == commentAttachment.AttachmentId);
            }

            return commentAttachment;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated, including loading
        /// every Attachment into a lookup. Each enumeration repeats the full load, which costs one
        /// query per pass instead of one per row.
        /// </summary>
        private IEnumerable<CommentAttachment> GetAllChildData(IEnumerable<CommentAttachment> commenAttachmentList)
        {
            var attachmentTable = _attachmentDataAccess.Get().ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);

            foreach (var commentAttachment in commenAttachmentList)
            {
                Attachment attachment;
                if (attachmentTable.TryGetValue(commentAttachment.AttachmentId, out attachment))
                {
                    commentAttachment.Attachment = attachment;
                    yield return commentAttachment;
                }
            }
        }

        /// <summary>
        /// Returns only the number of link rows inserted plus updated. Attachment rows are saved
        /// afterwards but are not counted.
        /// </summary>
        private int SaveAllChildData(IEnumerable<CommentAttachment> commentAttachmentList)
        {
            int rows = 0;
            var attachmentTable = new Dictionary<Guid, Attachment>();
            
            // Save the core of the entity as a whole
            if (!commentAttachmentList.IsNullOrEmpty())
            {
                var dataCoreTable = GetBase().ToNullSafeDictionary(a => a.AttachmentId);
                var addList = new List<CommentAttachment>();
                var updateList = new List<CommentAttachment>();
                var alreadyInSaveList = new HashSet<Guid>();

                foreach (var commentAttachment in commentAttachmentList)
                {
                    var attachmentId = commentAttachment.AttachmentId;
                    
                    // The first Attachment seen for an id wins. If an id is first met on a new row
                    // that has no Attachment, alreadyInSaveList then blocks later duplicates from
                    // supplying one.
                    if (commentAttachment.Attachment != null && !attachmentTable.ContainsKey(attachmentId) && !alreadyInSaveList.Contains(attachmentId))
                    {
                        attachmentTable.Add(attachmentId, commentAttachment.Attachment);
                    }

                    CommentAttachment cachedEntity;
                    // A new id is queued for insert only once, even if it appears several times.
                    // An existing id is queued for update each time a copy differs from the stored
                    // row.
                    if (!dataCoreTable.TryGetValue(attachmentId, out cachedEntity))
                    {
                        if (!alreadyInSaveList.Contains(attachmentId))
                        {
                            alreadyInSaveList.Add(attachmentId);
                            addList.Add(commentAttachment);
                        }
                    }
                    else if (commentAttachment.AreDifferent(cachedEntity))
                    {
                        updateList.Add(commentAttachment);
                    }
                }

                // Inserts run before updates. Both lists are built against a single snapshot taken
                // before any write.
                if (!addList.IsNullOrEmpty()) { rows += base.InsertAll(addList); }
                if (!updateList.IsNullOrEmpty()) { rows += base.UpdateAll(updateList); }
            }

            // Save child data
            if (!attachmentTable.IsNullOrEmpty())
            {
                // Compared against the stored Attachment rows, so an unchanged Attachment causes
                // no write.
                var attachmentCacheTable = _attachmentDataAccess.GetBase().ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);
                var addList = new List<Attachment>();
                var updateList = new List<Attachment>();

                foreach (var attachmentEntry in attachmentTable)
                {
                    var attchmentId = attachmentEntry.Key;
                    var attachment = attachmentEntry.Value;
                    
                    Attachment cachedEntity;
                    if (!attachmentCacheTable.TryGetValue(attchmentId, out cachedEntity))
                    {
                        addList.Add(attachment);
                    }
                    else if (attachment.AreDifferent(cachedEntity))
                    {
                        updateList.Add(attachment);
                    }
                }

                if (!addList.IsNullOrEmpty()) { _attachmentDataAccess.InsertAll(addList); }
                if (!updateList.IsNullOrEmpty()) { _attachmentDataAccess.UpdateAll(updateList); }
            }
            
            return rows;
        }

        private int DeleteAllChildData(IEnumerable<CommentAttachment> commentAttachmentList)
        {
            int rows = 0;
            
            if (commentAttachmentList.IsNullOrEmpty()) { return rows; }

            var attachmentIdHashSet = commentAttachmentList.Select(a => a.AttachmentId).ToHashSet();
            if (attachmentIdHashSet.IsNullOrEmpty()) { return rows; }
            
            // The id filter is pushed into the query only while the id count is below the store's
            // limit. For example, with a limit of 500, 3 ids use the Contains query, while 600 ids
            // load every row and filter in memory.
            var useIdsForDelete = attachmentIdHashSet.Count < _attachmentDataAccess.InClauseLimit();
                
            var attachmentList = useIdsForDelete
                ? _attachmentDataAccess.GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                : _attachmentDataAccess.GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();
            
            // Attachment rows are deleted before the link rows that point at them.
            if (!attachmentList.IsNullOrEmpty()) { _attachmentDataAccess.DeleteAll(attachmentList); }

            // Selects stored link rows by AttachmentId instead of using the passed objects, so any
            // link row sharing one of these ids is deleted too.
            var commentAttachments = useIdsForDelete
                ? GetBase(_ => attachmentIdHashSet.Contains(_.AttachmentId)).ToNullSafeList()
                : GetBase().EmptyIfNull().Where(a => attachmentIdHashSet.Contains(a.AttachmentId)).ToList();
            
            if (!commentAttachments.IsNullOrEmpty()) { rows += base.DeleteAll(commentAttachments); }

            return rows;
        }
    }
}
