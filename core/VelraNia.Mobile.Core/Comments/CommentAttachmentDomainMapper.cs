/*
 * Converts between comment-attachment entities and models, handing the nested Attachment to an
 * injected attachment mapper.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Comments
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class CommentAttachmentDomainMapper : IDomainMapper<CommentAttachment, CommentAttachmentModel>
    {
        private readonly IDomainMapper<Attachment, AttachmentModel> _attModelDomainMapper;
        
        public CommentAttachmentDomainMapper(IDomainMapper<Attachment, AttachmentModel> attModelDomainMapper)
        {
            _attModelDomainMapper = attModelDomainMapper;
        }

        /// <summary>
        /// AttachmentId is read from the nested model.Attachment, so a model whose Attachment is
        /// null fails here. IsSynced is always set to true on the resulting entity.
        /// </summary>
        public CommentAttachment MapToEntity(CommentAttachmentModel model)
        {
            return new CommentAttachment
            {
                AttachmentId = model.Attachment.AttachmentId,
                CommentId = model.CommentId,
                EmployeeId = model.EmployeeId,
                IsSynced = true,
                DateDeleted = model.DateDeleted,

                Attachment = _attModelDomainMapper.MapToEntity(model.Attachment)
            };
        }

        /// <summary>
        /// IsSynced is not carried over to the model. The entity's AttachmentId reaches the model
        /// only through whatever the nested mapper puts on the attachment model.
        /// </summary>
        public CommentAttachmentModel MapToModel(CommentAttachment entity)
        {
            return new CommentAttachmentModel
            {
                CommentId = entity.CommentId,
                EmployeeId = entity.EmployeeId,
                Attachment = _attModelDomainMapper.MapToModel(entity.Attachment),
                DateDeleted = entity.DateDeleted
            };
        }
    }
}
