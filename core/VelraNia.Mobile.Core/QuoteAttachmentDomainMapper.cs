/*
 * Converts quote attachments between model and entity, handing the nested Attachment to an
 * injected attachment mapper in both directions.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class QuoteAttachmentDomainMapper : IDomainMapper<QuoteAttachment, QuoteAttachmentModel>
    {
        private readonly IDomainMapper<Attachment, AttachmentModel> _attachmentDomainMapper;

        public QuoteAttachmentDomainMapper(IDomainMapper<Attachment, AttachmentModel> attachmentDomainMapper)
        {
            _attachmentDomainMapper = attachmentDomainMapper;
        }

        /// <summary>
        /// model.Attachment is read directly for AttachmentId, so it must be present. A missing
        /// RemoteId gives Id 0, LocalQuoteId is reset to 0, and IsSynced is set to true.
        /// </summary>
        public QuoteAttachment MapToEntity(QuoteAttachmentModel model)
        {
            return new QuoteAttachment
            {
                Id = model.RemoteId ?? 0,
                LocalQuoteId = 0,
                QuoteId = model.QuoteId,
                AttachmentId = model.Attachment.AttachmentId,
                UploadingEmployeeId = model.UploadingEmployeeId,
                IsSynced = true,
                DateDeleted = model.DateDeleted,
                Attachment = _attachmentDomainMapper.MapToEntity(model.Attachment),
            };
        }

        /// <summary>
        /// AttachmentId and LocalQuoteId are not copied to the model. The attachment's identity
        /// travels in the nested Attachment instead.
        /// </summary>
        public QuoteAttachmentModel MapToModel(QuoteAttachment entity)
        {
            return new QuoteAttachmentModel
            {
                RemoteId = entity.Id,
                QuoteId = entity.QuoteId,
                UploadingEmployeeId = entity.UploadingEmployeeId,
                DateDeleted = entity.DateDeleted,
                Attachment = _attachmentDomainMapper.MapToModel(entity.Attachment),
            };
        }
    }
}
