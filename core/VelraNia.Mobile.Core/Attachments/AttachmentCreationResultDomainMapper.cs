/*
 * Converts between the Attachment entity and AttachmentCreationResult by copying the five fields
 * they share: id, blob name, blob URL, thumbnail URL and creation date.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Core.Attachments
{
    public class AttachmentCreationResultDomainMapper : IDomainMapper<Attachment, AttachmentCreationResult>
    {
        public AttachmentCreationResult MapToModel(Attachment model)
        {
            if (model is null)
                throw new ArgumentNullException("entity was null");
            
            var domainModel = new AttachmentCreationResult
            {
                AttachmentId = model.AttachmentId,
                BlobName = model.BlobName,
                BlobUrl = model.BlobUrl,
                ThumbnailUrl = model.ThumbnailUrl,
                DateCreated = model.DateCreated
            };
            return domainModel;
        }

        public Attachment MapToEntity(AttachmentCreationResult entity)
        {
            if (entity is null)
                throw new ArgumentNullException("attachment was null");
            // Only those five fields are set on the new entity. File name, size, type and blob URL
            // expiry are left unset here, and no type or expiry is derived.
            var attachment = new Attachment()
            {
                AttachmentId = entity.AttachmentId,
                BlobName = entity.BlobName,
                BlobUrl = entity.BlobUrl,
                ThumbnailUrl = entity.ThumbnailUrl,
                DateCreated = entity.DateCreated
            };
            return attachment;
        }
    }
}
