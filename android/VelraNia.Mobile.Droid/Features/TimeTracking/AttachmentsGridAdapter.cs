using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using Square.Picasso;
using FileType = VelraNia.Mobile.Storage.FileContentType.FileType;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    /// <summary>
    /// Square thumbnail grid over a fixed set of attachments keyed by row index 0..Count-1.
    /// </summary>
    class AttachmentsGridAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// There is only one view type, and OnCreateViewHolder rejects any other value.
        /// </summary>
        private const int ItemViewType = 0;
        private readonly Dictionary<int, AttachmentModel> _attachments;
        private readonly Subject<AttachmentModel> _attachmentTapSub;

        /// <summary>
        /// ScreenPercentage is used to control the size of the image
        /// and will be a [0..1] value.
        /// </summary>
        private readonly float _imageScreenPercentage = 0.25f;

        /// <summary>
        /// This subject is notified when the whole set of attachments is tapped.
        /// </summary>
        private readonly Subject<object> _attachmentViewTapSub;

        /// <summary>
        /// This boolean decides if we are tapping the whole gridView (false) or
        /// an individual attachment (true).
        /// </summary>
        private readonly bool _enableTapForIndividualAttachment;

        public AttachmentsGridAdapter(IEnumerable<AttachmentModel> attachments, Subject<AttachmentModel> attachmentTapSub, Subject<object> attachmentViewTapSub, bool enableTap)
        {
            // The attachments are indexed once here and the adapter never updates them, so a new
            // set needs a new adapter.
            _attachments = attachments.IndexedByRow();
            _attachmentTapSub = attachmentTapSub;
            _attachmentViewTapSub = attachmentViewTapSub;
            _enableTapForIndividualAttachment = enableTap;
        }

        public override int ItemCount => _attachments.Count;

        public override int GetItemViewType(int position)
        {
            return ItemViewType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType != ItemViewType)
                throw new Exception(string.Format("Error in {0} - viewType should be {1}.", nameof(AttachmentsGridAdapter), ItemViewType));

            var inflater = LayoutInflater.From(parent.Context);
            var view = inflater.Inflate(Resource.Layout.view_attachment_cell, parent, false);

            return new AttachmentsCellViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as AttachmentsCellViewHolder;
            // The position must be an existing key, which holds for 0..Count-1.
            var attachmentModel = _attachments[position];

            var deviceWidth = vh.Image.Context.Resources.DisplayMetrics.WidthPixels;
            // A 1080px-wide display gives 1080 * 0.25 = 270px. The cast truncates any fraction.
            var imageWidth = (int)(deviceWidth * _imageScreenPercentage);

            // Minimum and maximum are both set to the same value to pin the thumbnail to an
            // imageWidth square.
            vh.Image.SetMinimumWidth(imageWidth);
            vh.Image.SetMinimumHeight(imageWidth);
            vh.Image.SetMaxWidth(imageWidth);
            vh.Image.SetMaxHeight(imageWidth);

            // Load image thumbnail depending on type of attachment
            if (attachmentModel.FileType == FileType.Image)
            {
                // Fills in the view so that no blank space
                Square.Picasso.Picasso.Get().Load(attachmentModel.ImageUrl)
                    .Placeholder(Resource.Drawable.placeholder) // Image to display before the image is loaded
                    .Fit()
                    .CenterCrop()
                    .Into(vh.Image);
            }
            else
            {
                // Non-image types show a bundled thumbnail chosen by file type instead of loading
                // the file.
                var resourceId = Utils.GetThumbnailImageResource(attachmentModel.FileType);

                // Fills in the view so that no blank space
                Square.Picasso.Picasso.Get().Load(resourceId)
                    .Placeholder(Resource.Drawable.placeholder)
                .Fit()
                .CenterCrop()
                    .Into(vh.Image);
            }

            // Add click listeners - one for the individual attachment
            // and one for the whole gridView
            if (_enableTapForIndividualAttachment)
            {
                // Depending on the flag, each adapter publishes to only one of the two subjects
                // and never to the other.
                vh.Container.SetOnClickListener(new OnClickListener((View v) =>
                {
                    _attachmentTapSub.OnNext(attachmentModel);
                }));
            }
            else
            {
                vh.ItemView.SetOnClickListener(new OnClickListener((View v) =>
                {
                    _attachmentViewTapSub.OnNext(this);
                }));
            }
        }
    }
}
