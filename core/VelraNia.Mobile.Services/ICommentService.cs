using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services
{
    public interface ICommentService
    {
        IObservable<bool> CommentAddedUpdatedEvent { get; }

        Task<Comment> GetComment(int commentId);
        /// <summary>
        /// An entity is named by its association type together with an int id or a Guid.
        /// </summary>
        Task<IEnumerable<Comment>> GetComments(CommentAssociationType? associationType, int? associationId = null, Guid? associationGuid = null);
        Task<IEnumerable<Attachment>> GetAttachmentsForComment(CommentAssociationType? associationType, int? associationId = null, Guid? associationGuid = null);
        Task<bool> AddComment(Comment comment, IEnumerable<Attachment> attachmentList);
        Task<bool> AddAttachmentsToComment(Comment comment, IEnumerable<Attachment> attachmentList);
        Task<bool> UpdateComment(Comment comment);
        Task<bool> DeleteComment(Comment comment);
        Task<bool> DeleteAttachmentFromComment(Comment comment, Attachment attachment);
        Task<bool> DeleteAttachmentFromComment(Guid attachmentId);
        Task<bool> AddFollowerToEntity(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId);
        Task<bool> DeleteFollowerFromEntity(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId);
        IEnumerable<CommentFollower> GetCurrentUserFollowingEntity();
        Task<bool> SyncNewComments();
        Task<bool> SyncFollowing();
        Task<bool> HasNewNotifications(DateTime lastSyncDateTime);
        string MessagePartsToString(IEnumerable<CommentMessagePart> parts);
        /// <summary>
        /// GetCommentPlainText and MessagePartsToString both turn message parts into a string.
        /// </summary>
        string GetCommentPlainText(IEnumerable<CommentMessagePart> parts);
        Task<bool> CheckIfEntityFollowerExists(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId);
        Task<bool> IsEmployeeOwnerOfAttachment(int employeeId, Guid attachmentId);
        Task<bool> UndoDeleteAttachmentsFromComment(int commentId, IEnumerable<Guid> attachmentIds);
        int GetCommentsCount(CommentAssociationType associationType, int? associationId, Guid? associationGuid);
    }
}
