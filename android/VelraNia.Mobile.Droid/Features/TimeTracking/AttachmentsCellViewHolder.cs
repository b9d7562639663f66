/*
 * Caches the image and container views of one attachment grid cell, looking them up once when the
 * holder is created so that binding skips repeated view searches.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    class AttachmentsCellViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Image { get; }

        public RelativeLayout Container { get; }

        public AttachmentsCellViewHolder(View view) : base(view)
        {
            Image = view.FindViewById<ImageView>(Resource.Id.image);
            Container = view.FindViewById<RelativeLayout>(Resource.Id.container);
        }
    }
}
