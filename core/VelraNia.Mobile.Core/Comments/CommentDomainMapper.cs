/*
 * Converts comments between the model shape and the stored entity shape in both directions. Shared
 * fields are copied one by one, and each attachment is handed to an injected attachment mapper.
 * Only the entity side carries sync flags, so they are set on the way in and dropped on the way
 * out.
 */
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Comments
{
    public class CommentDomainMapper : IDomainMapper<Comment, CommentModel>
    {
        private readonly IDomainMapper<CommentAttachment, CommentAttachmentModel> _commentAttachmentDomainMapper;

        public CommentDomainMapper(IDomainMapper<CommentAttachment, CommentAttachmentModel> commentAttachmentDomainMapper)
        {
            _commentAttachmentDomainMapper = commentAttachmentDomainMapper;
        }

        /// <summary>
        /// The result is always marked IsSynced true and IsNew false, whatever the model holds. A
        /// null Attachments list stays null and null entries are skipped. The remaining entries are
        /// mapped and collected into a list at once.
        /// </summary>
        public Comment MapToEntity(CommentModel model)
        {
            return new Comment
            {
                CommentId = model.CommentId,
                AssociationType = model.AssociationType,
                AssociationId = model.AssociationId,
                AssociationGuid = model.AssociationGuid,
                Message = model.Message,
                EmployeeId = model.EmployeeId,
                IsSynced = true,
                IsNew = false,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                RecipientEmployeeIds = model.RecipientEmployeeIds,
                Attachments = model.Attachments?.Where(a => a != null).Select(a => _commentAttachmentDomainMapper.MapToEntity(a)).ToList()
            };
        }

        /// <summary>
        /// Attachments is left as a deferred query rather than a list, so the attachment mapper
        /// runs again every time the result's Attachments is enumerated. Null handling matches
        /// MapToEntity.
        /// </summary>
        public CommentModel MapToModel(Comment entity)
        {
            return new CommentModel
            {
                CommentId = entity.CommentId,
                AssociationType = entity.AssociationType,
                AssociationId = entity.AssociationId,
                AssociationGuid = entity.AssociationGuid,
                Message = entity.Message,
                EmployeeId = entity.EmployeeId,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted,
                RecipientEmployeeIds = entity.RecipientEmployeeIds,
                Attachments = entity.Attachments?.Where(a => a != null).Select(a => _commentAttachmentDomainMapper.MapToModel(a))
            };
        }
    }
}
