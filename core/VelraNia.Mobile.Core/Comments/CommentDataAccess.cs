/*
 * Wraps the shared SQLite data access for comments so that its overridden reads and writes also
 * handle each comment's recipient rows, attachment rows and author display fields. Reads load
 * comments through the base class, then fill in recipient employee IDs, attachments and the
 * author's name, avatar text and color from the three injected data accesses. Writes split the
 * incoming comments into new and changed rows against the stored comment table, then reconcile
 * each comment's recipient and attachment rows by inserting, deleting or updating the differences.
 * Deletes remove child rows before the comment rows themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using Serilog;

namespace VelraNia.Mobile.Core.Comments
{
  public class CommentDataAccess : SharedSQLiteDataAccess<Comment>
  {
    /// <summary>
    /// Join rows linking a comment to its recipient employees; read when loading and reconciled
    /// against RecipientEmployeeIds when saving.
    /// </summary>
    private readonly IDataAccess<CommentRecipient> _commentRecipientDataAccess;
    private readonly IDataAccess<CommentAttachment> _commentAttachmentDataAccess;
    /// <summary>
    /// Only read, to copy the author's display fields onto loaded comments; never written here.
    /// </summary>
    private readonly IDataAccess<Employee> _employeeDataAccess;

    #region Constructors

    public CommentDataAccess(IVelraNiaDatabase db, IDataAccess<CommentRecipient> commentRecipientDataAccess, IDataAccess<CommentAttachment> commentAttachmentDataAccess, IDataAccess<Employee> employeeDataAccess)
        : base(db)
    {
      _commentRecipientDataAccess = commentRecipientDataAccess;
      _commentAttachmentDataAccess = commentAttachmentDataAccess;
      _employeeDataAccess = employeeDataAccess;
    }

    #endregion

    #region Public Members

    /// <summary>
    /// GetAllChildData is an iterator, so the three child tables are read when the result is first
    /// enumerated, not when Get returns, and again on every new enumeration.
    /// </summary>
    public override IEnumerable<Comment> Get()
    {
      var comments = base.Get();
      return GetAllChildData(comments);
    }

    public override IEnumerable<Comment> Get(Expression<Func<Comment, bool>> predicate)
    {
      var comments = base.Get(predicate);
      return GetAllChildData(comments);
    }

    /// <summary>
    /// GetChildData passes a null through, so Find returns null when nothing matches.
    /// </summary>
    public override Comment Find(Expression<Func<Comment, bool>> predicate)
    {
      var comment = base.Find(predicate);
      return GetChildData(comment);
    }

    /// <summary>
    /// Runs the shared save path without replace; an existing comment with the same ID that differs
    /// is updated instead of inserted, and an unchanged one writes no comment row and adds 0 to the
    /// result.
    /// </summary>
    public override int Insert(Comment comment)
    {
      if (comment == null) return 0;

      var commentList = new List<Comment> { comment };
      return SaveAllChildData(commentList);
    }

    public override int InsertAll(IEnumerable<Comment> commentList)
    {
      if (commentList.IsNullOrEmpty()) return 0;

      return SaveAllChildData(commentList.ToList());
    }

    /// <summary>
    /// Routed through InsertOrReplaceAll so that new comments are written with insert-or-replace.
    /// </summary>
    public override int InsertOrReplace(Comment comment)
    {
      if (comment == null) return 0;

      var commentList = new List<Comment> { comment };
      return InsertOrReplaceAll(commentList);
    }

    public override int InsertOrReplaceAll(IEnumerable<Comment> commentList)
    {
      if (commentList.IsNullOrEmpty()) return 0;

      return SaveAllChildData(commentList.ToList(), true);
    }

    /// <summary>
    /// Uses the same path as Insert, so a comment whose ID is not stored yet is inserted; note that
    /// the single-item Update uses a plain insert while UpdateAll passes replace as true.
    /// </summary>
    public override int Update(Comment comment)
    {
      if (comment == null) return 0;

      var commentList = new List<Comment> { comment };
      return SaveAllChildData(commentList);
    }

    public override int UpdateAll(IEnumerable<Comment> commentList)
    {
      if (commentList.IsNullOrEmpty()) return 0;

      return SaveAllChildData(commentList.ToList(), true);
    }

    /// <summary>
    /// DeleteAllChildData removes the recipient and attachment rows before the comment row itself.
    /// </summary>
    public override int Delete(Comment comment)
    {
      if (comment == null) return 0;

      var commentList = new List<Comment> { comment };
      return DeleteAllChildData(commentList);
    }

    public override int DeleteAll(IEnumerable<Comment> commentList)
    {
      if (commentList.IsNullOrEmpty()) return 0;

      return DeleteAllChildData(commentList);
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Issues separate queries for recipients, attachments and the author, so it suits one comment;
    /// lists use GetAllChildData instead.
    /// </summary>
    private Comment GetChildData(Comment comment)
    {
      if (comment == null) return null;

      // EmptyIfNull lets a null result from Get become an empty ID list instead of failing in
      // Select.
      comment.RecipientEmployeeIds = _commentRecipientDataAccess.Get(_ => _.CommentId == comment.CommentId).EmptyIfNull().Select(a => a.EmployeeId).ToList();
      comment.Attachments = _commentAttachmentDataAccess.Get(_ => _.CommentId == comment.CommentId).ToNullSafeList();

      var employee = _employeeDataAccess.Find(_ => _.EmployeeId == comment.EmployeeId);
      if (employee != null)
      {
        comment.EmployeeName = employee.FullName;
        comment.EmployeeAvatar = employee.AvatarText;
        comment.EmployeeColor = employee.Color;
      }
      else
      {
        // A chained assignment, so all three display fields become empty strings when the author
        // is not found.
        comment.EmployeeName = comment.EmployeeAvatar = comment.EmployeeColor = string.Empty;
      }

      return comment;
    }

    /// <summary>
    /// Reads the whole recipient, attachment and employee tables once into dictionaries keyed by
    /// comment or employee ID, then resolves each comment by lookup, so the cost is three
    /// full-table reads however many comments are enumerated.
    /// </summary>
    private IEnumerable<Comment> GetAllChildData(IEnumerable<Comment> commentList)
    {
      var commentRecipientTable = _commentRecipientDataAccess.Get().ToSafeDictionaryOfLists(a => a.CommentId, a => a.EmployeeId);
      var commentAttachmentTable = _commentAttachmentDataAccess.Get().ToSafeDictionaryOfLists(a => a.CommentId);
      var commentEmployeeTable = _employeeDataAccess.GetBase().ToNullSafeDictionary(a => a.EmployeeId);

      foreach (var comment in commentList)
      {
        // Comments with no recipient or attachment rows get fresh empty lists rather than null.
        comment.RecipientEmployeeIds = commentRecipientTable.TryGetValue(comment.CommentId, out var recipientList) ? recipientList : new List<int>();
        comment.Attachments = commentAttachmentTable.TryGetValue(comment.CommentId, out var attachmentList) ? attachmentList : new List<CommentAttachment>();

        if (commentEmployeeTable.TryGetValue(comment.EmployeeId, out var employee))
        {
          comment.EmployeeName = employee.FullName;
          comment.EmployeeAvatar = employee.AvatarText;
          comment.EmployeeColor = employee.Color;
        }
        else
        {
          comment.EmployeeName = comment.EmployeeAvatar = comment.EmployeeColor = string.Empty;
        }

        yield return comment;
      }
    }

    /// <summary>
    /// Writes comment rows first, then reconciles child rows; the returned count covers only
    /// comment rows, not recipient or attachment changes.
    /// </summary>
    private int SaveAllChildData(IEnumerable<Comment> commentList, bool replace = false)
    {
      var rowCount = 0;

      var recipientTable = new Dictionary<int, List<int>>();
      var attachmentTable = new Dictionary<int, List<CommentAttachment>>();

      if (!commentList.IsNullOrEmpty())
      {
        // Snapshot of all stored comments keyed by ID: an ID not found is new, and a found one is
        // written only when AreDifferent reports a change, though its child rows are still
        // reconciled below.
        var commentTable = base.GetBase().ToNullSafeDictionary(a => a.CommentId);
        var newCommentList = new List<Comment>();
        var modifiedCommentList = new List<Comment>();

        foreach (var comment in commentList)
        {
          var commentId = comment.CommentId;
          if (!commentTable.TryGetValue(commentId, out var c))
          {
            newCommentList.Add(comment);
          }
          else if (c.AreDifferent(comment))
          {
            modifiedCommentList.Add(comment);
          }
        }

        if (!newCommentList.IsNullOrEmpty())
        {
          // The replace flag picks InsertOrReplaceAll over InsertAll for new comments only;
          // modified ones always go through UpdateAll.
          rowCount += replace ? base.InsertOrReplaceAll(newCommentList) : base.InsertAll(newCommentList);
        }

        if (!modifiedCommentList.IsNullOrEmpty())
        {
          rowCount += base.UpdateAll(modifiedCommentList);
        }

        // Dictionary.Add throws if two input comments share a CommentId, and since this runs after
        // the comment rows are written, those writes stay in place when it throws.
        foreach (var comment in commentList)
        {
          var commentId = comment.CommentId;
          // A null or empty recipient list becomes an empty list, which means every stored
          // recipient of that comment gets deleted below.
          recipientTable.Add(commentId, !comment.RecipientEmployeeIds.IsNullOrEmpty() ? comment.RecipientEmployeeIds : new List<int>());
          attachmentTable.Add(commentId, !comment.Attachments.IsNullOrEmpty() ? comment.Attachments : new List<CommentAttachment>());
        }
      }

      if (!recipientTable.IsNullOrEmpty())
      {
        var recipientDataAccess = _commentRecipientDataAccess;
        var tableRecipientTable = recipientDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.CommentId);
        var insertList = new List<CommentRecipient>();
        var deleteList = new List<CommentRecipient>();

        foreach (var recipientRow in recipientTable)
        {
          var commentId = recipientRow.Key;
          var recipientList = recipientRow.Value;
          // No stored rows for this comment, so every requested recipient is inserted and the set
          // difference is skipped.
          if (!tableRecipientTable.TryGetValue(commentId, out var tableRecipientList))
          {
            foreach (var id in recipientList)
            {
              insertList.Add(new CommentRecipient() { CommentId = commentId, EmployeeId = id });
            }
            continue;
          }

          // Set difference in both directions; for example stored {3, 5} and requested {5, 7}
          // delete the row for 3, insert 7 and leave 5 untouched.
          var newEmployeeIds = recipientList.ToHashSet();
          foreach (var recipient in tableRecipientList)
          {
            if (!newEmployeeIds.Contains(recipient.EmployeeId)) deleteList.Add(recipient);
          }

          var oldEmployeeIds = tableRecipientList.Select(a => a.EmployeeId).ToHashSet();
          foreach (var id in recipientList)
          {
            if (!oldEmployeeIds.Contains(id))
            {
              insertList.Add(new CommentRecipient() { CommentId = commentId, EmployeeId = id });
            }
          }
        }

        if (!insertList.IsNullOrEmpty()) recipientDataAccess.InsertAll(insertList);
        if (!deleteList.IsNullOrEmpty()) recipientDataAccess.DeleteAll(deleteList);
      }

      if (!attachmentTable.IsNullOrEmpty())
      {
        var attachmentDataAccess = _commentAttachmentDataAccess;
        var tableAttachmentTable = attachmentDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.CommentId);
        var insertList = new List<CommentAttachment>();
        var deleteList = new List<CommentAttachment>();
        var modifyList = new List<CommentAttachment>();

        foreach (var attachmentRow in attachmentTable)
        {
          var commentId = attachmentRow.Key;
          var attachmentList = attachmentRow.Value;
          // For comments with no stored attachments, copies are inserted with CommentId forced to
          // the owning comment; attachments added further down for comments that already have rows
          // are inserted as given.
          if (!tableAttachmentTable.TryGetValue(commentId, out var tableAttachmentList))
          {
            foreach (var attachments in attachmentList)
            {
              insertList.Add(new CommentAttachment()
                                            {
                                                Attachment = attachments.Attachment,
                                                AttachmentId = attachments.AttachmentId,
                                                CommentId = commentId,
                                                EmployeeId = attachments.EmployeeId,
                                                IsSynced = attachments.IsSynced,
                                                DateDeleted = attachments.DateDeleted,
                                            });
            }
            continue;
          }

          // Attachments are matched by AttachmentId within one comment; stored ones missing from
          // the new list are deleted.
          var newAttachmentIds = attachmentList.Select(a => a.AttachmentId).ToHashSet();
          foreach (var attachment in tableAttachmentList)
          {
            if (!newAttachmentIds.Contains(attachment.AttachmentId)) deleteList.Add(attachment);
          }

          // ToDictionary throws if stored rows for this comment repeat an AttachmentId.
          var oldAttachmentIdTable = tableAttachmentList.ToDictionary(a => a.AttachmentId);
          foreach (var attachment in attachmentList)
          {
            if (!oldAttachmentIdTable.TryGetValue(attachment.AttachmentId, out var oldAttachment))
            {
              insertList.Add(attachment);
            }
            else if (oldAttachment.AreDifferent(attachment))
            {
              modifyList.Add(attachment);
            }
          }
        }

        if (!insertList.IsNullOrEmpty()) attachmentDataAccess.InsertAll(insertList);
        if (!deleteList.IsNullOrEmpty()) attachmentDataAccess.DeleteAll(deleteList);
        if (!modifyList.IsNullOrEmpty()) attachmentDataAccess.UpdateAll(modifyList);
      }

      return rowCount;
    }

    /// <summary>
    /// Deletes only rows that actually exist for the given IDs, children first, and returns the
    /// number of comment rows removed.
    /// </summary>
    private int DeleteAllChildData(IEnumerable<Comment> commentList)
    {
      var rowCount = 0;

      if (!commentList.IsNullOrEmpty())
      {
        var commentIdHashSet = commentList.Select(a => a.CommentId).ToHashSet();

        if (!commentIdHashSet.IsNullOrEmpty())
        {
          // With strictly fewer IDs than the IN-clause limit, filtering runs in the database
          // through Contains; at or above it, the whole table is loaded and filtered in memory.
          // The same choice applies to all three tables.
          var useFastDelete = commentIdHashSet.Count < _commentRecipientDataAccess.InClauseLimit();

          var recipientList = useFastDelete ? _commentRecipientDataAccess.GetBase(_ => commentIdHashSet.Contains(_.CommentId)).ToNullSafeList()
                            : _commentRecipientDataAccess.GetBase().EmptyIfNull().Where(a => commentIdHashSet.Contains(a.CommentId)).ToList();
          if (!recipientList.IsNullOrEmpty()) _commentRecipientDataAccess.DeleteAll(recipientList);

          var attachmentList = useFastDelete ? _commentAttachmentDataAccess.GetBase(_ => commentIdHashSet.Contains(_.CommentId)).ToNullSafeList()
                             : _commentAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => commentIdHashSet.Contains(a.CommentId)).ToList();
          if (!attachmentList.IsNullOrEmpty()) _commentAttachmentDataAccess.DeleteAll(attachmentList);

          var deleteList = useFastDelete ? base.GetBase(_ => commentIdHashSet.Contains(_.CommentId)).ToNullSafeList()
                         : base.GetBase().EmptyIfNull().Where(a => commentIdHashSet.Contains(a.CommentId)).ToList();
          // Comment IDs with no stored row are simply skipped, so they add nothing to the count.
          if (!deleteList.IsNullOrEmpty())
          {
            rowCount += base.DeleteAll(deleteList);
          }
        }
      }

      return rowCount;
    }

    #endregion
  }
}
