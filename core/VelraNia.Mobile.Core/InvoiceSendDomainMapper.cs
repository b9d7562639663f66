/*
 * Maps an invoice send request, with its recipients, subject, body, copy-to-self flag and
 * attachments, between model and entity in both directions. A null input returns null rather than
 * throwing, and each attachment goes through the injected attachment mapper.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using System.Linq;

namespace VelraNia.Mobile.Core
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class InvoiceSendDomainMapper : IDomainMapper<InvoiceSend, InvoiceSendModel>
    {
        private readonly IDomainMapper<Attachment, AttachmentModel> _attachmentDomainMapper;

        public InvoiceSendDomainMapper(IDomainMapper<Attachment, AttachmentModel> attachmentDomainMapper)
        {
            _attachmentDomainMapper = attachmentDomainMapper;
        }

        public InvoiceSend MapToEntity(InvoiceSendModel model)
        {
            // A null model maps to null, so callers must be ready for a null entity.
            if (model == null)
            {
                return null;
            }

            // RemoteId is assigned to Id as it stands, without GetValueOrDefault, and no IsSynced
            // flag is set.
            return new InvoiceSend
            {
                InvoiceId = model.InvoiceId,
                Id = model.RemoteId,
                Recipients = model.Recipients,
                Subject = model.Subject,
                Body = model.Body,
                SendCopyToMyself = model.SendCopyToMyself,
                Attachments = model.Attachments.IsNullOrEmpty() ? new System.Collections.Generic.List<Attachment>() : model.Attachments.Select(a =>
                {
                    // The attachment mapper converts each attachment model; when IsNullOrEmpty
                    // reports true, the entity gets a new empty list instead.
                    return _attachmentDomainMapper.MapToEntity(a);
                }).ToList()
            };
        }

        public InvoiceSendModel MapToModel(InvoiceSend entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new InvoiceSendModel
            {
                InvoiceId = entity.InvoiceId,
                RemoteId = entity.Id,
                Recipients = entity.Recipients,
                Subject = entity.Subject,
                Body = entity.Body,
                SendCopyToMyself = entity.SendCopyToMyself,
                Attachments = entity.Attachments.IsNullOrEmpty() ? new System.Collections.Generic.List<AttachmentModel>() : entity.Attachments.Select(a =>
                {
                    // Mirrors MapToEntity, giving a new empty list when the entity's attachments
                    // are reported empty.
                    return _attachmentDomainMapper.MapToModel(a);
                }).ToList()
            };
        }
    }
}
