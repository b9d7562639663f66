/*
 * Job row for the picker layout. It fills the three JobCellViewHolder views from the picker cell's
 * IDs so that the shared Bind can run against them.
 */
using Android.Views;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class JobPickerViewHolder : JobCellViewHolder
    {
        public JobPickerViewHolder(View view) : base(view)
        {
            JobColorLayout = view.FindViewById<View>(Resource.Id.job_color_layout);
            JobNameTextView = view.FindViewById<TextView>(Resource.Id.job_name_tv);
            JobNumberTextView = view.FindViewById<TextView>(Resource.Id.job_no_tv);
        }
    }
}
