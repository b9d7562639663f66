/*
 * Holds the job name and duration text views of a header row. Unlike GpsTrakItemViewHolder, Bind
 * takes the item as an argument instead of reading a CellItem property. It copies both strings
 * into the views unchanged.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class TimelineHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView JobNameTextView { get; }
        public TextView JobDurationTextView { get; }

        public TimelineHeaderViewHolder(View view) : base(view)
        {
            JobNameTextView = view.FindViewById<TextView>(Resource.Id.timeline_header_job_name);
            JobDurationTextView = view.FindViewById<TextView>(Resource.Id.timeline_header_job_duration);
        }

        public void Bind(TimelineHeaderDataItem item)
        {
            JobNameTextView.Text = item.JobName;
            JobDurationTextView.Text = item.JobDuration;
        }
    }
}
