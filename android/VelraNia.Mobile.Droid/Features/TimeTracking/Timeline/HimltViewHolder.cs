/*
 * Holds the single help-text label of a Himlt row; it has no Bind method and only exposes the
 * label reference.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class HimltViewHolder : RecyclerView.ViewHolder
    {
        public TextView Label { get; }

        public HimltViewHolder(View view) : base(view)
        {
            Label = view.FindViewById<TextView>(Resource.Id.timeline_help_text);
        }
    }
}
