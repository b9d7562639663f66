/*
 * Shows a comment's non-image attachments as rows with a file-type icon and a file name. Tapping a
 * row publishes the attachment id to the Subject given to the constructor. Items are stored by
 * their input position, the same way as in the comment adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexFileRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly System.Reactive.Subjects.Subject<Guid> _onAttachmentTapped;

        public override int ItemCount => commentAttachments.Count;

        private Dictionary<int, CommentAttachment> commentAttachments = new Dictionary<int, CommentAttachment>();

        public CommentIndexFileRecyclerAdapter(IEnumerable<CommentAttachment> data, System.Reactive.Subjects.Subject<Guid> onAttachmentTapped)
        {
            {
                var i = 0;
                // A captured counter gives key 0 to the first attachment, 1 to the next, and so on
                // in enumeration order; null or empty data gives no rows.
                commentAttachments = !data.IsNullOrEmpty() ? data.ToDictionary(_ => i++) : new Dictionary<int, CommentAttachment>();
            }

            _onAttachmentTapped = onAttachmentTapped;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var cell = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_comment_index_file_cell, parent, false);
            return new CommentIndexFileRecyclerAdapterViewHolder(cell);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            CommentIndexFileRecyclerAdapterViewHolder commentIndexFileRecyclerAdapterViewHolder;
            CommentAttachment commentAttachment;

            // Positions outside 0 to ItemCount-1 are ignored.
            if (position >= 0 && position < ItemCount)
            {
                // Relies on the holder having been created by OnCreateViewHolder above, which
                // makes only this holder type.
                commentIndexFileRecyclerAdapterViewHolder = viewHolder as CommentIndexFileRecyclerAdapterViewHolder;
                commentAttachment = commentAttachments[position];
                var attachment = commentAttachment.Attachment;

                // The listener is replaced on every bind so that a recycled row reports the id of
                // the attachment it now shows.
                commentIndexFileRecyclerAdapterViewHolder.ItemView.SetOnClickListener(new OnClickListener(_ => _onAttachmentTapped.OnNext(commentAttachment.AttachmentId)));

                // The helper returns a colour and an icon text for the attachment's type; the icon
                // is drawn as text, so both the text and the text colour are set.
                var (color, icon) = Utils.GetMaterialIconImageResource(commentIndexFileRecyclerAdapterViewHolder.Icon.Context, attachment.Type);
                commentIndexFileRecyclerAdapterViewHolder.Icon.Text = icon;
                commentIndexFileRecyclerAdapterViewHolder.Icon.SetTextColor(color);
                commentIndexFileRecyclerAdapterViewHolder.Name.Text = attachment.FileName;
            }
        }
    }

    public class CommentIndexFileRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Icon { get; }
        public TextView Name { get; }

        public CommentIndexFileRecyclerAdapterViewHolder(View itemView) : base(itemView)
        {
            Icon = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_file_icon);
            Name = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_file_name);
        }
    }
}
