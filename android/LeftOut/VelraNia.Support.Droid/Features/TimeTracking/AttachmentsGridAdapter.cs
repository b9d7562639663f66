/*
 * Shows attachments as grid cells in a RecyclerView. Image attachments load their ImageUrl through
 * Picasso at 64 dp, and other file types show a 24 dp type icon from
 * Utils.GetThumbnailImageResource. The constructor indexes the attachments by position, so
 * OnBindViewHolder can look each one up by its adapter position. Each tap goes to one of two
 * caller-supplied subjects, chosen once by the enableTap flag: one receives the tapped attachment,
 * the other receives the adapter itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Support.Droid.Common;
using Square.Picasso;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
    internal class AttachmentsGridAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// This is the only view type, and OnCreateViewHolder throws for any other value.
        /// </summary>
        private const int ItemViewType = 0;
        private const int ImageSize = 64;
        private const int ThumbnailSize = 24;

        private readonly Subject<AttachmentModel> _attachmentTapSub;
        private readonly Subject<object> _attachmentViewTapSub;
        private readonly bool _enableTapForIndividualAttachment;
        /// <summary>
        /// The keys are positions 0..n-1, matching adapter positions.
        /// </summary>
        private readonly Dictionary<int, AttachmentModel> _attachments = new Dictionary<int, AttachmentModel>();


        public AttachmentsGridAdapter(IEnumerable<AttachmentModel> attachments, Subject<AttachmentModel> attachmentTapSub, Subject<object> attachmentViewTapSub, bool enableTap)
        {
            var i = 0;
            // ToDictionary calls the key selector once per element in enumeration order, so three
            // attachments get keys 0, 1 and 2. When IsNullOrEmpty reports true, an empty
            // dictionary is used and ItemCount is 0.
            _attachments = attachments.IsNullOrEmpty() ? new Dictionary<int, AttachmentModel>() : attachments.ToDictionary(_ => i++);
            _attachmentTapSub = attachmentTapSub;
            _attachmentViewTapSub = attachmentViewTapSub;
            _enableTapForIndividualAttachment = enableTap;
        }

        public override int ItemCount => _attachments?.Count() ?? 0;

        public override int GetItemViewType(int position)
        {
            return ItemViewType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType != ItemViewType)
            {
                throw new Exception($"Error in {nameof(AttachmentsGridAdapter)} - viewType should be {ItemViewType}.");
            }
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_attachments_gridview_cell, parent, false);
            return new AttachmentsCellViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var attachmentsCell = holder as AttachmentsCellViewHolder;
            // The position is below ItemCount, so it is one of the dictionary keys.
            var attachment = _attachments[position];

            if (attachment.FileType == Mobile.Storage.FileContentType.FileType.Image)
            {
                // Resize takes pixels, so the 64 dp size is converted first. The placeholder icon
                // shows until the image has loaded.
                Picasso.With(attachmentsCell.Image.Context).Load(attachment.ImageUrl).Resize(DpToPx(attachmentsCell.Image.Context, ImageSize), DpToPx(attachmentsCell.Image.Context, ImageSize)).Placeholder(Resource.Drawable.ic_attach_file_black_24dp).Into(attachmentsCell.Image);
            }
            else
            {
                int fileTypeImageResource = Utils.GetThumbnailImageResource(attachment.FileType);
                Picasso.With(attachmentsCell.Image.Context).Load(fileTypeImageResource).Resize(DpToPx(attachmentsCell.Image.Context, ThumbnailSize), DpToPx(attachmentsCell.Image.Context, ThumbnailSize)).Into(attachmentsCell.Image);
            }

            // The listener is set on every bind and replaces the one from the cell's previous
            // attachment, so a recycled cell reports the attachment it now shows.
            if (_enableTapForIndividualAttachment)
            {
                attachmentsCell.Container.SetOnClickListener(new OnClickListener(v =>
                {
                    _attachmentTapSub.OnNext(attachment);
                }));
            }
            else
            {
                // In this mode the whole cell reports a tap on the grid as a whole, passing the
                // adapter rather than an attachment.
                attachmentsCell.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    _attachmentViewTapSub.OnNext(this);
                }));
            }
        }

        private int DpToPx(Android.Content.Context ctx, int dp)
        {
            // The baseline density is 160 dpi. At 480 dpi, 64 dp becomes 64 × 3 = 192 px and 24 dp
            // becomes 72 px.
            return (int)Math.Round(dp * ((int)ctx.Resources.DisplayMetrics.DensityDpi / 160f), 0);
        }
    }

    /// <summary>
    /// Holds the cell's image view and container, so binding does not repeat the FindViewById
    /// lookups.
    /// </summary>
    internal class AttachmentsCellViewHolder : RecyclerView.ViewHolder
    {
        public AttachmentsCellViewHolder(View view) : base(view)
        {
            Image = view.FindViewById<Android.Widget.ImageView>(Resource.Id.attachments_cell_imageview);
            Container = view.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.attachments_cell_container);
        }

        public Android.Widget.ImageView Image { get; }

        public Android.Widget.RelativeLayout Container { get; }
    }
}
