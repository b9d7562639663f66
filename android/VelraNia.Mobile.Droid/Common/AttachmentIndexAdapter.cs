/*
 * Binds a dictionary of attachments to RecyclerView rows, each showing a thumbnail, a title and a
 * date-plus-detail subtitle. Images are loaded from their URL with Picasso, while other file types
 * get a type icon from Utils. Row taps are published on ClickAttachmentSubject, which a host
 * subscribes to for navigation.
 */
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using System;
using System.Reactive.Subjects;
using Java.Lang;
using System.Collections.Generic;
using Square.Picasso;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentIndexAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keyed by row position: OnBindViewHolder looks up Attachments[position], so keys must run
        /// 0 to Count-1 with no gaps. A null dictionary gives zero rows.
        /// </summary>
        public Dictionary<int, AttachmentModel> Attachments { get; set; }

        public override int ItemCount => Attachments?.Count ?? 0;

        public Subject<AttachmentModel> ClickAttachmentSubject { get; set; } = new Subject<AttachmentModel>();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as AttachmentViewHolder;
            var attachment = Attachments[position];
            // Image thumbnails are 64dp square, converted to device pixels before Picasso resizes
            // and center-crops them.
            var imageSizePixels = DpToPx(viewHolder.ThumbnailIcon.Context, 64);
            
            if (attachment.FileType == FileContentType.FileType.Image)
            {
                Picasso.With(viewHolder.ThumbnailIcon.Context)
                    .Load(attachment.ImageUrl)
                    .Resize(imageSizePixels, imageSizePixels)
                    .CenterCrop()
                    .Placeholder(Resource.Drawable.ic_attach_file_black_24dp)
                    .Into(viewHolder.ThumbnailIcon);
            }
            else
            {
                var resource = Utils.GetThumbnailImageResource(attachment.FileType);
                // Non-image files show a smaller 32dp type icon, loaded through the same Picasso
                // chain.
                imageSizePixels = DpToPx(viewHolder.ThumbnailIcon.Context, 32);

                Picasso.With(viewHolder.ThumbnailIcon.Context)
                    .Load(resource)
                 .Resize(imageSizePixels, imageSizePixels)
                    .CenterCrop()
                    .Placeholder(Resource.Drawable.ic_attach_file_black_24dp)
                    .Into(viewHolder.ThumbnailIcon);
            }
            
            viewHolder.Title.Text = attachment.Title;
            // The creation time is converted to local time and formatted as month/day/two-digit
            // year, followed by the detail text.
            viewHolder.SubTitle.Text = $"{attachment.DateCreated.ToLocalTime():MM/dd/yy}, {attachment.Detail}";
            // A new listener is set on every bind and replaces the old one, so a recycled row
            // reports the attachment it now shows.
            viewHolder.ItemView.SetOnClickListener(new OnClickListener((v) =>
            {
                ClickAttachmentSubject.OnNext(attachment);
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new AttachmentViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_attachment_index, parent, false));
        }
        
        private int DpToPx(Context ctx, int dp)
        {
            // Scales dp by density relative to the 160 dpi baseline and rounds. For example, 64dp
            // at 480 dpi gives 64 × 3 = 192 px, and 64dp at 420 dpi gives 64 × 2.625 = 168 px.
            return (int)System.Math.Round(dp * ((int)ctx.Resources.DisplayMetrics.DensityDpi / 160f));
        }

        public class AttachmentViewHolder : RecyclerView.ViewHolder
        {
            public ImageView ThumbnailIcon { get; }
            public TextView Title { get; }
            public TextView SubTitle { get; }

            public AttachmentViewHolder(View itemView) : base(itemView)
            {
                ThumbnailIcon = itemView.FindViewById<ImageView>(Resource.Id.attachment_index_item_thumbnail);
                Title = itemView.FindViewById<TextView>(Resource.Id.attachment_index_item_title);
                SubTitle = itemView.FindViewById<TextView>(Resource.Id.attachment_index_item_subtitle);
            }
        }
    }
}
