/*
 * Holds the one image view of an attachment tile. The view is looked up once, when the holder is
 * created, so binding does no view search.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexImageRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Image { get; }

        public CommentIndexImageRecyclerAdapterViewHolder(View itemView) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.CommentIndex_ImageTile_Image);
        }
    }
}
