/*
 * Draws a line divider under each visible child of a RecyclerView, inset on the left by an
 * optional extra padding.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Common
{
	public class RecyclerDividerItemDecoration : RecyclerView.ItemDecoration
	{
		private readonly Android.Graphics.Drawables.Drawable _divider;
		private readonly int _paddingLeft;

		public RecyclerDividerItemDecoration(Context context, int paddingLeft = 0)
		{
			_divider = ContextCompat.GetDrawable(context, Resource.Drawable.line_divider);
			_paddingLeft = paddingLeft;
		}

		public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
		{
			var left = parent.PaddingLeft + _paddingLeft;
			var right = parent.Width - parent.PaddingRight;

			var childCount = parent.ChildCount;
			for (var i = 0; i < childCount; i++)
			{
				var child = parent.GetChildAt(i);
				var layoutParams = (RecyclerView.LayoutParams) child.LayoutParameters;

				// Each divider starts below the child's bottom margin and is as tall as the
				// drawable. For example, bottom 200, margin 8 and height 2 draw from 208 to 210.
				var top = child.Bottom + layoutParams.BottomMargin;
				var bottom = top + _divider.IntrinsicHeight;
				_divider.SetBounds(left, top, right, bottom);
				_divider.Draw(c);
			}
		}
	}
}
