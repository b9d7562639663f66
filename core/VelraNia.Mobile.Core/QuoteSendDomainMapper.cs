/*
 * Converts quote send requests (recipients, subject, body, copy-to-self flag and attachments)
 * between the model and the domain entity. Each attachment goes to an injected attachment mapper.
 * Both directions copy the scalar fields one to one, with RemoteId on the model matching Id on the
 * entity. A null or empty attachment list becomes a new empty list.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class QuoteSendDomainMapper : IDomainMapper<QuoteSend, QuoteSendModel>
    {
        private readonly IDomainMapper<Attachment, AttachmentModel> _attachmentDomainMapper;

        public QuoteSendDomainMapper(IDomainMapper<Attachment, AttachmentModel> attachmentDomainMapper)
        {
            _attachmentDomainMapper = attachmentDomainMapper;
        }

        public QuoteSend MapToEntity(QuoteSendModel model)
        {
            return new QuoteSend
            {
                QuoteId = model.QuoteId,
                Id = model.RemoteId,
                Recipients = model.Recipients,
                Subject = model.Subject,
                Body = model.Body,
                SendCopyToMyself = model.SendCopyToMyself,
                Attachments = model.Attachments.IsNullOrEmpty() ? new List<Attachment>() : model.Attachments.Select(a => { return _attachmentDomainMapper.MapToEntity(a); }).ToList(),
            };
        }

        public QuoteSendModel MapToModel(QuoteSend entity)
        {

            return new QuoteSendModel
            {
                QuoteId = entity.QuoteId,
                RemoteId = entity.Id,
                Recipients = entity.Recipients,
                Subject = entity.Subject,
                Body = entity.Body,
                SendCopyToMyself = entity.SendCopyToMyself,
                Attachments = entity.Attachments.IsNullOrEmpty() ? new List<AttachmentModel>() : entity.Attachments.Select(a => { return _attachmentDomainMapper.MapToModel(a); }).ToList(),
            };
        }
    }
}
