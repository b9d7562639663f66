/*
 * Holds the title view of a section header row. It has no bind method, so callers set
 * TitleTextView.Text themselves.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class HeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleTextView { get; }

        public HeaderViewHolder(View view) : base(view)
        {
            TitleTextView = view.FindViewById<TextView>(Resource.Id.headerTextView);
        }
    }
}
