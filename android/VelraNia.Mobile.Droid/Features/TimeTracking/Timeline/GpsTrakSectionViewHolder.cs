/*
 * Shows a GPS-track section row: a label and two location icons of different sizes, with exactly
 * one icon visible at a time. ToggleViewState reads the assigned section's IsSelected. When it is
 * true, the larger icon shows and the label turns bold. Otherwise the smaller icon shows and the
 * label uses normal weight. CellItem must be assigned before ToggleViewState runs.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class GpsTrakSectionViewHolder : RecyclerView.ViewHolder
    {
        public GpsTrakSectionDataItem CellItem { get; set; }
        public TextView GpsTrakLabel { get; }
        public ImageView LocationIconLarge { get; }
        public ImageView LocationIconSmall { get; }

        public GpsTrakSectionViewHolder(View view) : base(view)
        {
            GpsTrakLabel = view.FindViewById<TextView>(Resource.Id.timeline_gpstrak_section_label);
            LocationIconLarge = view.FindViewById<ImageView>(Resource.Id.timeline_gpstrak_location_icon_24);
            LocationIconSmall = view.FindViewById<ImageView>(Resource.Id.timeline_gpstrak_location_icon_18);
        }

        public void ToggleViewState()
        {
            // IsSelected is a plain bool from TimelineBaseDataItem, so comparing with true is the
            // same as testing it directly.
            if (CellItem.IsSelected == true)
            {
                LocationIconLarge.Visibility = ViewStates.Visible;
                LocationIconSmall.Visibility = ViewStates.Gone;
                GpsTrakLabel.Typeface = Typeface.DefaultBold;
            }
            else
            {
                LocationIconLarge.Visibility = ViewStates.Gone;
                LocationIconSmall.Visibility = ViewStates.Visible;
                GpsTrakLabel.Typeface = Typeface.Default;
            }
        }
    }
}
