/*
 * Feeds a RecyclerView with attachment rows. The Attachments setter stores the list in a
 * dictionary keyed by position. OnCreateViewHolder inflates a row and caches its views.
 * OnBindViewHolder fills those views and wires a tap that is passed to a weakly held
 * IAttachmentTappedListener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Core.Attachments;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;
using VelraNia.Support.Droid;
using Square.Picasso;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Held weakly, so the adapter does not keep the listener alive; once the target is
        /// collected, taps are ignored.
        /// </summary>
        WeakReference<IAttachmentTappedListener> _listener;
        Dictionary<int, AttachmentModel> _attachments;

        public AttachmentsAdapter()
        {
        }

        /// <summary>
        /// Reuses an existing weak reference when there is one, so later calls only retarget it.
        /// </summary>
        public void SetOnAttachmentTappedListener(IAttachmentTappedListener attachmentTappedListener)
        {
            if (_listener == null)
            {
                _listener = new WeakReference<IAttachmentTappedListener>(attachmentTappedListener);
            }
            else
            {
                _listener.SetTarget(attachmentTappedListener);
            }
        }

        /// <summary>
        /// Zero until Attachments is first assigned, because _attachments starts null.
        /// </summary>
        public override int ItemCount => _attachments?.Count ?? 0;

        bool TimeClock { get; set; }

        /// <summary>
        /// The getter yields an empty sequence, not null, before any assignment; the setter
        /// replaces the whole list and refreshes every row.
        /// </summary>
        public IEnumerable<AttachmentModel> Attachments
        {
            get { return _attachments?.Values ?? Enumerable.Empty<AttachmentModel>(); }
            set
            {
                if (value.IsNullOrEmpty())
                {
                    _attachments = new Dictionary<int, AttachmentModel>();
                } else
                {
                    // Keys follow input order: three attachments become keys 0, 1 and 2, which
                    // OnBindViewHolder reads back by adapter position.
                    int i = 0;
                    _attachments = value.ToDictionary(_ => i++, _ => _);                   
                }

                NotifyDataSetChanged();
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = (ViewHolder)holder;
            var att = _attachments[position];

            if (att.FileType == FileContentType.FileType.IMAGE)
            {
                // Images load from ImageUrl through Picasso, resized and center-cropped to 60 by
                // 60, with the attach icon shown until loading finishes.
                Picasso.With(vh.Image.Context).Load(att.ImageUrl).Resize(60, 60).CenterCrop().Placeholder(Resource.Drawable.ic_attach_file_black_24dp).Into(vh.Image);
            }
            else
            {
                vh.Image.SetImageResource(Resource.Drawable.genericfileicon);
            }

            vh.Name.Text = att.FileName;
            vh.Size.Text = att.Detail;

            // A fresh click listener is set on each bind and captures this row's attachment, so a
            // recycled view reports the attachment it now shows.
            vh.ItemView.SetOnClickListener(new VelraNia.Support.Droid.Common.OnClickListener((View v) =>
            {
                if (_listener != null && _listener.TryGetTarget(out IAttachmentTappedListener listener))
                {
                    listener.OnAttachmentTapped(att);
                }
    
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var root = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_attachments, parent, false);
            return new ViewHolder(root);
        }

        /// <summary>
        /// Looks up the row's image, name and size views once per inflated row, so binding does not
        /// search the layout again.
        /// </summary>
        class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageView Image { get; }
            public TextView Name { get; }
            public TextView Size { get; }

            public ViewHolder(View v) : base(v)
            {
                Image = v.FindViewById<ImageView>(Resource.Id.attachment_fragment_listItem_itemImage);
                Name = v.FindViewById<TextView>(Resource.Id.attachment_fragment_listItem_itemName);
                Size = v.FindViewById<TextView>(Resource.Id.attachment_fragment_listItem_itemSize);
            }
        }
    }
}
