/*
 * Holds the icon and file-name text views of one attachment row, found once when the row is
 * created; the icon shows a glyph as text.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexFileRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Icon { get; }
        public TextView Name { get; }

        public CommentIndexFileRecyclerAdapterViewHolder(View itemView) : base(itemView)
        {
            Icon = itemView.FindViewById<TextView>(Resource.Id.icon);
            Name = itemView.FindViewById<TextView>(Resource.Id.file_name);
        }
    }
}
