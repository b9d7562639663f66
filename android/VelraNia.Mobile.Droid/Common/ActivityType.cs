/*
 * Defines an activity type and callback interfaces for selected notes, selected attachments and
 * tapped attachments.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.Droid.Common
{
    public enum ActivityType
    {
        Notes = 0,
        NotesAndAttachment = 1,
        /// <summary>
        /// This shares the value 0 with Notes, so Undefined, Notes and default(ActivityType) all
        /// compare equal.
        /// </summary>
        Undefined = Notes
    }

    public interface IOnNotesSelectedListener
    {
        void OnNotesSelected(string notes);
    }

    public interface IOnAttachmentSelectedListener
    {
        void OnAttachmentSelected(IEnumerable<VelraNia.Mobile.Domain.Attachment> attachment);
    }

    public interface IAttachmentTappedListener
    {
        void OnAttachmentTapped(AttachmentModel attachmentModel);
    }
}
