/*
 * Supplies the two pages of the notes-and-attachments pager, a notes page at position 0 and an
 * attachments page at position 1, and exposes their current contents so the hosting activity can
 * build its result. Both fragments are created once in the constructor and the same instances are
 * handed back on every request.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Core;
using AndroidFragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Common
{
    public class NotesAndAttachmentsViewPagerAdapter : FragmentPagerAdapter
    {
        private const string NotesTitle = "Notes";
        private const string AttachmentsTitle = "Attachments";
        private const int NotesPosition = 0;
        private const int AttachmentsPosition = 1;

        /// <summary>
        /// Held for the adapter's whole life, so GetItem, GetFragment and the Notes and Attachments
        /// properties all refer to the same two fragments.
        /// </summary>
        private readonly NotesFragment _notesFragment;
        private readonly AttachmentsFragment _attachmentsFragment;

        public NotesFragment NotesFragment => _notesFragment;
        public AttachmentsFragment AttachmentsFragment => _attachmentsFragment;
        public IEnumerable<AttachmentModel> Attachments => _attachmentsFragment.Attachments;
        public string Notes => _notesFragment.Notes;

        public override int Count { get; } = 2; // NotesFragment & AttachmentsFragment

        public NotesAndAttachmentsViewPagerAdapter(FragmentManager fm, string notes, IEnumerable<Attachment> attachments)
            : base(fm)
        {
            _notesFragment = NotesFragment.CreateInstance(notes);
            _attachmentsFragment = AttachmentsFragment.CreateInstance();

            // Null entries are dropped before conversion; the attachments argument itself must not
            // be null or Where throws. Where and Select are deferred, so FromEntity runs, with
            // App.User's date-time format, whenever the sequence is enumerated.
            attachments = attachments.Where(a => a != null);
            _attachmentsFragment.Attachments = attachments.Select(a => AttachmentModel.FromEntity(a, App.User.DateTimeFormat));
        }

        public NotesFragment GetNotesFragment() => _notesFragment;

        /// <summary>
        /// Any position other than 0 or 1 falls back to the notes fragment.
        /// </summary>
        public override AndroidFragment GetItem(int position)
        {
            switch (position)
            {
                case NotesPosition:
                    return _notesFragment;
                case AttachmentsPosition:
                    return _attachmentsFragment;
            }

            return _notesFragment;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case NotesPosition:
                    return new Java.Lang.String(NotesTitle);
                case AttachmentsPosition:
                    return new Java.Lang.String(AttachmentsTitle);
            }

            return new Java.Lang.String(NotesTitle);
        }

        /// <summary>
        /// Because every fragment reports PositionNone, a NotifyDataSetChanged call makes the pager
        /// drop and re-request all attached pages.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            // This method should return an Integer that represents the position of the item being passed as its argument. 
            // So if the item's overall position doesn't change, then PositionUnchanged is returned, and data will not be reloaded.
            return PositionNone;
        }

        public AndroidFragment GetFragment(int position)
        {
            switch (position)
            {
                case NotesPosition:
                    return _notesFragment;
                case AttachmentsPosition:
                    return _attachmentsFragment;
            }

            return _notesFragment;
        }
    }
}
