/*
 * Lists the non-image attachments of one comment as rows, each with an icon glyph and a file name.
 * The comment adapter creates a new instance on each bind with the filtered list, and each row tap
 * sends the attachment's id into the shared subject.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexFileRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly Subject<Guid> _onAttachmentTapped;

        public override int ItemCount => commentAttachments.Count;

        private Dictionary<int, CommentAttachment> commentAttachments = new Dictionary<int, CommentAttachment>();

        public CommentIndexFileRecyclerAdapter(
            IEnumerable<CommentAttachment> data,
            Subject<Guid> onAttachmentTapped)
        {
            // Rows are looked up by position in this dictionary, as in the comment adapter.
            this.commentAttachments = data.IndexedByRow();
            _onAttachmentTapped = onAttachmentTapped;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.comment_index_file_row, parent, false);
            return new CommentIndexFileRecyclerAdapterViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (position >= 0 && position < ItemCount)
            {
                CommentIndexFileRecyclerAdapterViewHolder holder = viewHolder as CommentIndexFileRecyclerAdapterViewHolder;

                CommentAttachment item = commentAttachments[position];
                Attachment attachment = item.Attachment;

                // The tap reports the comment attachment's AttachmentId; opening the file is left
                // to the subscriber.
                holder.ItemView.SetOnClickListener(new OnClickListener((a) => { _onAttachmentTapped.OnNext(item.AttachmentId); }));

                // The icon is text: a glyph and its colour are chosen from the attachment's file
                // type and applied to the Icon TextView.
                var (iconColor, iconText) = Common.Utils.GetMaterialIconImageResource(holder.Icon.Context, attachment.Type);

                holder.Icon.Text = iconText;
                holder.Icon.SetTextColor(iconColor);
                holder.Name.Text = attachment.FileName;
            }
        }
    }
}
