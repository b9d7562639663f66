/*
 * Holds the single label of a row shown for a deleted comment; the adapter fills it with localized
 * text, and a null view leaves it null.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexCommentDeletedRecyclerViewHolder : RecyclerView.ViewHolder
    {
        public TextView Name { get; }

        public CommentIndexCommentDeletedRecyclerViewHolder(View itemView) : base(itemView)
        {
            if (itemView != null)
            {
                Name = itemView.FindViewById<TextView>(Resource.Id.deleted_name);
            }
        }
    }
}
