/*
 * Shows image attachments as square thumbnails in a horizontal list. Each image is loaded from its
 * blob URL with Picasso, and tapping it publishes the attachment id to the given Subject. The edge
 * of each thumbnail is a fixed fraction of the screen height. The first and last items get extra
 * outer padding.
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
using Square.Picasso;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexImageRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly System.Reactive.Subjects.Subject<Guid> _onAttachmentTapped;
        /// <summary>
        /// Fraction of the display height used for the thumbnail edge; on a screen 2000 px tall
        /// this gives 400 px.
        /// </summary>
        private readonly float _imageScreenPercentage = 0.2f;

        public override int ItemCount => commentAttachments.Count;

        private Dictionary<int, CommentAttachment> commentAttachments = new Dictionary<int, CommentAttachment>();

        public CommentIndexImageRecyclerAdapter(IEnumerable<CommentAttachment> data, System.Reactive.Subjects.Subject<Guid> onAttachmentTapped)
        {
            {
                var i = 0;
                // Keys follow enumeration order starting at 0, so dictionary keys and adapter
                // positions match; null or empty data gives no items.
                commentAttachments = !data.IsNullOrEmpty() ? data.ToDictionary(_ => i++) : new Dictionary<int, CommentAttachment>();
            }

            _onAttachmentTapped = onAttachmentTapped;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var cell = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_comment_index_image_cell, parent, false);
            return new CommentIndexImageRecyclerAdapterViewHolder(cell);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            CommentIndexImageRecyclerAdapterViewHolder commentIndexImageRecyclerAdapterViewHolder;
            CommentAttachment commentAttachment;

            if (position >= 0 && position < ItemCount)
            {
                // Relies on the holder having been created by OnCreateViewHolder above, the only
                // holder type this adapter makes.
                commentIndexImageRecyclerAdapterViewHolder = viewHolder as CommentIndexImageRecyclerAdapterViewHolder;
                commentAttachment = commentAttachments[position];
                var attachment = commentAttachment.Attachment;

                // Recomputed on every bind from the current display metrics as HeightPixels × 0.2,
                // truncated by the int cast; for example, 1920 gives 384.
                var imageSize = (int)(commentIndexImageRecyclerAdapterViewHolder.Image.Context.Resources.DisplayMetrics.HeightPixels * _imageScreenPercentage);
                commentIndexImageRecyclerAdapterViewHolder.Image.SetMinimumWidth(imageSize);
                commentIndexImageRecyclerAdapterViewHolder.Image.SetMinimumHeight(imageSize);

                // Picasso resizes the image to the same square and shows the attach-file icon
                // while loading. Loading into a recycled ImageView replaces any earlier pending
                // request for that view.
                Picasso.With(commentIndexImageRecyclerAdapterViewHolder.Image.Context)
                    .Load(attachment.BlobUrl)
                    .Resize(imageSize, imageSize)
                    .Placeholder(Resource.Drawable.ic_attach_file_black_24dp)
                    .Into(commentIndexImageRecyclerAdapterViewHolder.Image);

                // Set on every bind so a recycled thumbnail reports the attachment it now shows.
                commentIndexImageRecyclerAdapterViewHolder.Image.SetOnClickListener(new OnClickListener(_ => _onAttachmentTapped.OnNext(commentAttachment.AttachmentId)));

                // Padding is set in every branch because holders are reused, and skipping one
                // would carry edge padding into middle items. The first item gets left padding of
                // a regular bubble size plus small spacing; the last gets right padding of a large
                // icon size plus small spacing. With a single image, position 0 is also the last,
                // and only the left padding applies because the first branch wins.
                if (position == 0)
                {
                    var viewPaddingSize = Utils.GetResourceDimensionPixelSize(commentIndexImageRecyclerAdapterViewHolder.Image.Context, Resource.Dimension.bubble_size_regular)
                                        + Utils.GetResourceDimensionPixelSize(commentIndexImageRecyclerAdapterViewHolder.Image.Context, Resource.Dimension.spacing_small);
                    commentIndexImageRecyclerAdapterViewHolder.Image.SetPadding(viewPaddingSize, 0, 0, 0);
                }
                else if (position == ItemCount - 1)
                {
                    var viewPaddingSize = Utils.GetResourceDimensionPixelSize(commentIndexImageRecyclerAdapterViewHolder.Image.Context, Resource.Dimension.icon_size_large)
                                        + Utils.GetResourceDimensionPixelSize(commentIndexImageRecyclerAdapterViewHolder.Image.Context, Resource.Dimension.spacing_small);
                    commentIndexImageRecyclerAdapterViewHolder.Image.SetPadding(0, 0, viewPaddingSize, 0);
                }
                else
                    commentIndexImageRecyclerAdapterViewHolder.Image.SetPadding(0, 0, 0, 0);
            }
        }
    }

    public class CommentIndexImageRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Image { get; }

        public CommentIndexImageRecyclerAdapterViewHolder(View itemView) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.item_comment_index_image_image);
        }
    }
}
