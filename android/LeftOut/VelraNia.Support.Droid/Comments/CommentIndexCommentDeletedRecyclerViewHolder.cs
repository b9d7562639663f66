/*
 * Holds the name TextView of a deleted-comment row in a RecyclerView; when the item view is null,
 * Name stays null.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;

namespace VelraNia.Support.Droid.Comments
{
	public class CommentIndexCommentDeletedRecyclerViewHolder : RecyclerView.ViewHolder
	{
		public TextView Name { get; }

		public CommentIndexCommentDeletedRecyclerViewHolder(View itemView) : base(itemView)
		{
			if (itemView != null)
			{
				Name = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_deleted_cell_name);
			}
		}
	}
}
