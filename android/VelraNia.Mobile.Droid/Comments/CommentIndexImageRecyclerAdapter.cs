/*
 * Binds a comment's attachments into a row of square image tiles and loads each image from its
 * blob URL with Picasso. Taps are reported as the attachment's Guid through a subject that the
 * caller supplies. Tile size follows the screen height, and the first and last tiles get extra
 * edge padding.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Resources.Images;
using VelraNia.Mobile.Services;
using Square.Picasso;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexImageRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly Subject<Guid> _onAttachmentTapped;
        /// <summary>
        /// OnBindViewHolder reads entries by adapter position, so keys must run from 0 to Count -
        /// 1.
        /// </summary>
        private readonly Dictionary<int, CommentAttachment> _commentAttachments;
        public override int ItemCount => _commentAttachments.Count;

        private readonly float _imageScreenPercentage = .2f;

        public CommentIndexImageRecyclerAdapter(IEnumerable<CommentAttachment> data, Subject<Guid> onAttachmentTapped)
        {
            _commentAttachments = data.IndexedByRow();
            _onAttachmentTapped = onAttachmentTapped;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CommentIndexAttachmentItem, parent, false);
            return new CommentIndexImageRecyclerAdapterViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // An out-of-range position leaves the holder as it was.
            if (position < 0 || position >= ItemCount)
            {
                return;
            }

            var viewHolder = holder as CommentIndexImageRecyclerAdapterViewHolder;
            var commentAttachment = _commentAttachments[position];
            var attachment = commentAttachment.Attachment;
            var screenHeight = viewHolder.Image.Context.Resources.DisplayMetrics.HeightPixels;
            // Each tile side is 20% of the screen height; for example, a 1920 px tall screen gives
            // 384 px tiles.
            var imageSizePixels = (int)(screenHeight * _imageScreenPercentage);
            viewHolder.Image.SetMinimumWidth(imageSizePixels);
            viewHolder.Image.SetMinimumHeight(imageSizePixels);
            viewHolder.Image.SetMaxWidth(imageSizePixels);
            viewHolder.Image.SetMaxHeight(imageSizePixels);
            // Fit and CenterCrop scale the image to fill the tile and crop the overflow. The
            // placeholder shows until loading finishes.
            Picasso.Get().Load(attachment.BlobUrl).Placeholder(ImageResources.Placeholder_60dp).Fit().CenterCrop().Into(viewHolder.Image);

            // Replaces any listener left from an earlier bind, so a recycled tile reports its
            // current attachment.
            viewHolder.Image.SetOnClickListener(new OnClickListener(_ =>
            {
                _onAttachmentTapped.OnNext(commentAttachment.AttachmentId);
            }));

            // With a single tile, position 0 wins and only the left padding is applied.
            if (position == 0)
            {
                var leftMargin = Utils.GetResourceDimensionPixelSize(viewHolder.Image.Context, Resource.Dimension.spacingDefault) + Utils.GetResourceDimensionPixelSize(viewHolder.Image.Context, Resource.Dimension.attachmentIndicatorWidth);
                viewHolder.Image.SetPadding(leftMargin, 0, 0, 0);
            }
            else if (position == ItemCount - 1)
            {
                var rightMargin = Utils.GetResourceDimensionPixelSize(viewHolder.Image.Context, Resource.Dimension.spacingDouble) + Utils.GetResourceDimensionPixelSize(viewHolder.Image.Context, Resource.Dimension.attachmentIndicatorWidth);
                viewHolder.Image.SetPadding(0, 0, rightMargin, 0);
            }
            else
            {
                // Zeroing is needed because recycled holders keep the padding from an earlier
                // first or last position.
                viewHolder.Image.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
