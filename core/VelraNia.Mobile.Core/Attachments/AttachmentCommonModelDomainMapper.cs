/*
 * Converts between the stored Attachment entity and AttachmentModel by copying the shared fields
 * in both directions. The entity direction also fills two fields the model does not carry.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Core.Attachments
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class
        AttachmentCommonModelDomainMapper : IDomainMapper<Attachment, AttachmentModel>
    {
        public AttachmentModel MapToModel(Attachment model)
        {
            // A null input throws instead of mapping to null, so callers must remove nulls before
            // mapping.
            if (model is null)
                throw new ArgumentNullException("entity was null");

            var domainModel = new AttachmentModel
            {
                AttachmentId = model.AttachmentId,
                BlobName = model.BlobName,
                BlobUrl = model.BlobUrl,
                DateCreated = model.DateCreated,
                FileName = model.FileName,
                SizeBytes = model.SizeBytes,
                ThumbnailUrl = model.ThumbnailUrl
            };
            return domainModel;
        }

        public Attachment MapToEntity(AttachmentModel entity)
        {
            if (entity is null)
                throw new ArgumentNullException("attachment was null");
            var attachment = new Attachment
            {
                AttachmentId = entity.AttachmentId,
                BlobName = entity.BlobName,
                BlobUrl = entity.BlobUrl,
                DateCreated = entity.DateCreated,
                FileName = entity.FileName,
                SizeBytes = entity.SizeBytes,
                ThumbnailUrl = entity.ThumbnailUrl,
                Type = ContentTypes.GetFileType(entity.FileName),
                DateBlobUrlExpire = DateTime.UtcNow.AddDays(6)
            };
            return attachment;
        }
    }
}
