using System.Collections.Generic;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// View Subjects for Crew confirm page
    /// </summary>
    public class CrewConfirmViewSubjects
    {
        /// <summary>
        /// Sent when confirm button is tapped
        /// </summary>
        public readonly Subject<object> ConfirmTapSub;

        /// <summary>
        /// Sent when edit note button is tapped
        /// </summary>
        public readonly Subject<object> EditNotesTapSub;

        /// <summary>
        /// Sent when sync button is tapped
        /// </summary>
        public readonly Subject<object> SyncTapSub;

        /// <summary>
        /// Sent when the notes are added in from confirm note page
        /// </summary>
        public readonly Subject<string> NotesAddedSub;

        /// <summary>
        /// Sent when add attachment button is tapped
        /// </summary>
        public readonly Subject<object> AddAttachmentsTapSub;

        /// <summary>
        /// Sent when attachment are updated in confirm attachment page
        /// </summary>
        public readonly Subject<IEnumerable<Attachment>> AttachmentsUpdatedSub;

        /// <summary>
        /// Attachment-picker events and the permission result. They are plain Subjects like the
        /// rest, so nothing is replayed to late subscribers.
        /// </summary>
        public readonly Subject<AttachmentModel> OnAttachmentTapped;
        public readonly Subject<object> TakePictureTapped;
        public readonly Subject<object> AddFilesTapped;
        public readonly Subject<object> OpenGalleryTapped;
        public readonly Subject<IEnumerable<FileSelectionResult>> OnAttachmentAdded;
        public readonly Subject<bool> PermissionStatusResult;

        /// <summary>
        /// Every subject is created once and held in a readonly field, so all subscribers share the
        /// same instances for this object's lifetime. None is completed here.
        /// </summary>
        public CrewConfirmViewSubjects()
        {
            ConfirmTapSub = new Subject<object>();
            EditNotesTapSub = new Subject<object>();
            SyncTapSub = new Subject<object>();
            NotesAddedSub = new Subject<string>();
            AddAttachmentsTapSub = new Subject<object>();
            AttachmentsUpdatedSub = new Subject<IEnumerable<Attachment>>();
            OnAttachmentTapped = new Subject<AttachmentModel>();
            TakePictureTapped = new Subject<object>();
            AddFilesTapped = new Subject<object>();
            OpenGalleryTapped = new Subject<object>();
            OnAttachmentAdded = new Subject<IEnumerable<FileSelectionResult>>();
            PermissionStatusResult = new Subject<bool>();
        }

    }
}
