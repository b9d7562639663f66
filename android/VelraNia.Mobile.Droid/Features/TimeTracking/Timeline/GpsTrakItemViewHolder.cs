/*
 * Binds one tracked GPS point row from CellItem, showing its time and accuracy text, and draws
 * selection by switching both texts between bold and normal weight.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class GpsTrakItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView TimeTextView { get; }
        public TextView AccuracyTextView { get; }

        /// <summary>
        /// Must be assigned before Bind or ToggleViewState is called.
        /// </summary>
        public GpsTrakDataItem CellItem { get; set; }

        public GpsTrakItemViewHolder(View view) : base(view)
        {
            TimeTextView = view.FindViewById<TextView>(Resource.Id.tracked_time_tv);
            AccuracyTextView = view.FindViewById<TextView>(Resource.Id.tracked_accuracy_tv);
        }

        public void Bind()
        {
            TimeTextView.Text = CellItem.DataItem.TimeDisplay;
            AccuracyTextView.Text = CellItem.DataItem.AccuracyDescription;

            ToggleViewState();
        }

        /// <summary>
        /// Can be called on its own when the selection changes, without resetting either text.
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
