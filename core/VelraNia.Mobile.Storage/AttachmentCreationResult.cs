/*
 * Holds what creating an attachment record yields; StorageManager uploads the file under BlobName
 * and returns this object to its callers.
 */
using System;

namespace VelraNia.Mobile.Storage
{
    public class AttachmentCreationResult
    {
        public Guid AttachmentId { get; set; }
        public string BlobName { get; set; }
        public string BlobUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
