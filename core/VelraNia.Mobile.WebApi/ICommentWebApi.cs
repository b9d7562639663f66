/*
 * Declares comment calls in three groups: the comments themselves, their attachments and follow
 * state, mixing time-based pulls with batch pushes.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface ICommentWebApi
    {
        Task<IEnumerable<AddedIntResponseModel>> AddCommentsAsync(IEnumerable<CommentModel> comments);
        Task<SyncPackage<CommentModel>> GetCommentsAsync(DateTime startDateTime);
        /// <summary>
        /// Overload of the pull above that filters by association type, an optional id and an
        /// optional time window, and returns a plain list rather than a SyncPackage.
        /// </summary>
        Task<IEnumerable<CommentModel>> GetCommentsAsync(CommentAssociationType associationType, int? associationId, DateTime? startDateTime, DateTime? endDateTime);
        Task<IEnumerable<int>> UpdateCommentsAsync(IEnumerable<CommentModel> comments);
        Task<IEnumerable<int>> DeleteCommentsAsync(IEnumerable<CommentModel> comments);

        Task<SyncPackage<CommentAttachmentModel>> GetAttachmentsAsync(DateTime startDateTime);
        Task<IEnumerable<Guid>> AddAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments);
        Task<IEnumerable<Guid>> DeleteAttachmentsAsync(IEnumerable<CommentAttachmentModel> attachments);

        /// <summary>
        /// Takes no start time, unlike the other pulls here.
        /// </summary>
        Task<SyncPackage<CommentFollowerModel>> GetFollowingAsync();
        Task<bool> UpdateFollowAsync(CommentAssociationType associationType, int associationId, bool follow);
        Task<bool> HasNewNotificationSince(DateTime lastDateTime);
    }
}
