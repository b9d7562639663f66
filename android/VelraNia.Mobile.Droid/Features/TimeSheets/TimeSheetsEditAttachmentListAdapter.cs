using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    ///     The attachments of a time segment; when they can be edited a tapped row is removed after a confirmation.
    /// </summary>
    public class TimeSheetsEditAttachmentListAdapter : RecyclerView.Adapter
    {
        private readonly bool _canEdit;
        /// <summary>
        /// Never null: the setter swaps null for an empty list.
        /// </summary>
        private List<AttachmentModel> _attachments = new List<AttachmentModel>();

        public IEnumerable<AttachmentModel> Attachments
        {
            get => _attachments;
            set
            {
                // Copied into a list owned by the adapter, so the removals below change this list
                // and not the caller's sequence.
                _attachments = value?.ToList() ?? new List<AttachmentModel>();
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _attachments.Count;

        public TimeSheetsEditAttachmentListAdapter(bool canEdit)
        {
            _canEdit = canEdit;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_attachments, parent, false);
            return new AttachmentViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var attachmentHolder = (AttachmentViewHolder)holder;
            var attachment = _attachments[position];

            attachmentHolder.Name.Text = attachment.Title;
            attachmentHolder.Size.Text = attachment.Detail;

            // _canEdit is fixed for the adapter, so a recycled holder never carries a delete
            // listener from an editable row.
            if (!_canEdit) return;

            // Replaced on every bind so the listener captures the attachment now shown in this
            // holder.
            attachmentHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
            {
                Dialogs.DestructiveConfirm(v.Context, LocalizedStrings.DeleteAttachmentQuestion,
                    LocalizedStrings.AreYouSureYouWishToDeleteThisAttachment, LocalizedStrings.Delete, () =>
                    {
                        // Removes the instance captured at bind time rather than the item at a
                        // position, so list changes while the dialog is open do not shift the
                        // target.
                        _attachments.Remove(attachment);
                        NotifyDataSetChanged();
                    }).Show();
            }));
        }

        private class AttachmentViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; }
            public TextView Size { get; }

            public AttachmentViewHolder(View view) : base(view)
            {
                Name = view.FindViewById<TextView>(Resource.Id.attachment_fragment_listItem_itemName);
                Size = view.FindViewById<TextView>(Resource.Id.attachment_fragment_listItem_itemSize);
            }
        }
    }
}
