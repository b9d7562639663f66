/*
 * Converts invoice attachments between the stored entity and the app model and hands the nested
 * Attachment to the injected attachment mapper in both directions.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class InvoiceAttachmentDomainMapper : IDomainMapper<InvoiceAttachment, InvoiceAttachmentModel>
    {
        private readonly IDomainMapper<Attachment, AttachmentModel> _attachmentDomainMapper;

        public InvoiceAttachmentDomainMapper(
            IDomainMapper<Attachment, AttachmentModel> attachmentDomainMapper)
        {
            _attachmentDomainMapper = attachmentDomainMapper;
        }

        public InvoiceAttachment MapToEntity(InvoiceAttachmentModel model)
        {
            // An entity built from a model is marked as synced, with LocalInvoiceId 0 and an Id
            // taken from RemoteId, or 0 when that is absent; AttachmentId is read from
            // model.Attachment, so a model without an Attachment throws here.
            return new InvoiceAttachment
            {
                Id = model.RemoteId.GetValueOrDefault(),
                LocalInvoiceId = 0,
                InvoiceId = model.InvoiceId,
                AttachmentId = model.Attachment.AttachmentId,
                UploadingEmployeeId = model.UploadingEmployeeId,
                IsSynced = true,
                DateDeleted = model.DateDeleted,
                Attachment = _attachmentDomainMapper.MapToEntity(model.Attachment)
            };
        }

        public InvoiceAttachmentModel MapToModel(InvoiceAttachment entity)
        {
            // AttachmentId, LocalInvoiceId and IsSynced are not carried over to the model; the
            // attachment mapper supplies the nested attachment.
            return new InvoiceAttachmentModel
            {
                RemoteId = entity.Id,
                InvoiceId = entity.InvoiceId,
                UploadingEmployeeId = entity.UploadingEmployeeId,
                DateDeleted = entity.DateDeleted,
                Attachment = _attachmentDomainMapper.MapToModel(entity.Attachment)
            };
        }
    }
}
