/*
 * Holds the two text views of one GPS-track row, fills them from the assigned CellItem's DataItem,
 * and bolds both when that item is selected. CellItem must be set before Bind or ToggleViewState
 * runs, since both read it directly.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    internal class GpsTrakItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView TimeTextView { get; }
        public TextView AccuracyTextView { get; }
        public GpsTrakDataItem CellItem { get; set; }

        public GpsTrakItemViewHolder(View view) : base(view)
        {
            TimeTextView = view.FindViewById<TextView>(Resource.Id.timeline_gpstrak_cell_time);
            AccuracyTextView = view.FindViewById<TextView>(Resource.Id.timeline_gpstrak_cell_description);
        }

        public void Bind()
        {
            TimeTextView.Text = CellItem.DataItem.TimeDisplay;
            AccuracyTextView.Text = CellItem.DataItem.AccuracyDescription;

            // Bind ends by restyling, so a recycled holder does not keep bold text left over from
            // an earlier selected item.
            ToggleViewState();
        }

        /// <summary>
        /// Both branches set both typefaces, so this can be called on its own after IsSelected
        /// changes, without re-reading the text.
        /// </summary>
        public void ToggleViewState()
        {
            if (CellItem.IsSelected)
            {
                AccuracyTextView.Typeface = Typeface.DefaultBold;
                TimeTextView.Typeface = Typeface.DefaultBold;
            }
            else
            {
                AccuracyTextView.Typeface = Typeface.Default;
                TimeTextView.Typeface = Typeface.Default;
            }
        }
    }
}
