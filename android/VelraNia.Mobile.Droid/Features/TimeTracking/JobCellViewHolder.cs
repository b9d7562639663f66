/*
 * Base view holder for job rows. Bind paints a color strip with the job's color, or with the app's
 * primary color when none is set. It shows the trimmed name, and shows the trimmed job number only
 * when that number is non-empty.
 */
using Android.Graphics;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class JobCellViewHolder : RecyclerView.ViewHolder
    {
        public TextView JobNumberTextView { get; set; }
        public TextView JobNameTextView { get; set; }
        public View JobColorLayout { get; set; }

        /// <summary>
        /// The base constructor looks up no views, so subclasses must assign all three properties
        /// before Bind is called.
        /// </summary>
        public JobCellViewHolder(View view) : base(view) { }

        internal void Bind(Job job)
        {
            // A non-empty job Color overrides the primary color through Color.ParseColor, which
            // throws on text it cannot parse.
            var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.primary));
            if (!string.IsNullOrEmpty(job.Color))
            {
                color = Color.ParseColor(job.Color);
            }
            JobColorLayout.SetBackgroundColor(color);
            JobNameTextView.Text = job.NameTrim;

            // Both branches set Visibility so that a recycled row whose number was hidden shows it
            // again.
            if (string.IsNullOrEmpty(job.JobNumberTrim))
            {
                JobNumberTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                JobNumberTextView.Visibility = ViewStates.Visible;
                JobNumberTextView.Text = job.JobNumberTrim;
            }
        }
    }
}
