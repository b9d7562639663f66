/*
 * Bundles an attachment, its source type and an optional callback that takes a bool. All three are
 * set once by the constructor and are read-only afterwards. The callback stays null when the
 * caller leaves it out.
 */
using System;

namespace VelraNia.Mobile.UI.TimeTracking.Attachments.Models
{
    public class AttachmentDetailsParams
    {
        public AttachmentModel Attachment { get; private set; }

        public AttachmentSourceType AttachmentSourceType { get; private set; }

        public Action<bool> AttachmentDeleted { get; private set; }

        public AttachmentDetailsParams(AttachmentModel attachmentModel, AttachmentSourceType attachmentSourceType, Action<bool> attachmentDeleted = null)
        {
            Attachment = attachmentModel;
            AttachmentSourceType = attachmentSourceType;
            AttachmentDeleted = attachmentDeleted;
        }
    }
}
