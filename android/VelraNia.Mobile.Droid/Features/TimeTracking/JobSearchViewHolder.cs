/*
 * Job row for the search layout. It assigns the three JobCellViewHolder views from the search
 * cell's IDs, which lets the inherited Bind fill them.
 */
using Android.Views;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class JobSearchViewHolder : JobCellViewHolder
    {
        public JobSearchViewHolder(View view) : base(view)
        {
            JobColorLayout = view.FindViewById<View>(Resource.Id.job_color_layout);
            JobNameTextView = view.FindViewById<TextView>(Resource.Id.job_name);
            JobNumberTextView = view.FindViewById<TextView>(Resource.Id.job_no);
        }
    }
}
