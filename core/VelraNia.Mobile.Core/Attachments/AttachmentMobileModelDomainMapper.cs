/*
 * Converts between the stored attachment record and the mobile display model, in both directions.
 * MapToModel asks the injected user factory for the current employee's date-time format on every
 * call and uses it to format the creation time shown in the UI. In both directions the image URL
 * is the thumbnail URL, falling back to the blob URL, but only for image files; every other file
 * type gets the generic icon file name instead.
 */
using System;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Core.Attachments
{
    public class AttachmentMobileModelDomainMapper : IDomainMapper<Domain.Attachment, AttachmentModel>
    {
        private const string GEN_FILE_ICO = "genericfileicon.png";
        private readonly Func<User> _user;

        public AttachmentMobileModelDomainMapper(Func<User> user)
        {
            _user = user;
        }

        public AttachmentModel MapToModel(Domain.Attachment model)
        {
            // The user is fetched at each call, so the format follows whoever is signed in at that
            // moment; the cast throws if the factory returns a user that is not an
            // AuthenticatedUser.
            var dateTimeFormat = ((AuthenticatedUser)_user()).Employee.DateTimeFormat;
            if (model == null)
            {
                throw new ArgumentNullException("entity was null");
            }

            var dateCreatedTimeZone = new CSDateTimeLocale(model.DateCreated.ToLocalTime(), dateTimeFormat);
            var fileType = ContentTypes.GetFileType(model.FileName);

            return new AttachmentModel
            {
                ImageUrl = GetImageURl(fileType, model.ThumbnailUrl ?? model.BlobUrl),
                Title = model.FileName,
                AttachmentId = model.AttachmentId,
                FileType = fileType,
                UploadedDateFormatted = dateCreatedTimeZone.FullDateTime,
                BlobName = model.BlobName,
                FileName = model.FileName,
                SizeBytes = model.SizeBytes,
                DateCreated = model.DateCreated,
                BlobUrl = model.BlobUrl,
                LocalPath = model.LocalPath,
                ThumbnailUrl = GetImageURl(fileType, model.ThumbnailUrl ?? model.BlobUrl)
            };
        }

        public Domain.Attachment MapToEntity(AttachmentModel entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("attachment was null");
            }

            return new Domain.Attachment
            {
                AttachmentId = entity.AttachmentId,
                BlobName = entity.BlobName,
                BlobUrl = entity.BlobUrl,
                DateCreated = entity.DateCreated,
                FileName = entity.FileName,
                LocalPath = entity.LocalPath,
                SizeBytes = entity.SizeBytes,
                ThumbnailUrl = GetImageURl(entity.FileType, entity.ThumbnailUrl ?? entity.BlobUrl),
                Type = ContentTypes.GetFileType(entity.FileName)
            };
        }

        private static string GetImageURl(FileContentType.FileType type, string remoteUrl)
        {
            // Returns the remote URL only when the type is exactly Image.
            return type == FileContentType.FileType.Image ? remoteUrl : GEN_FILE_ICO;
        }
    }
}
