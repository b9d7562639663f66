/*
 * Lists jobs in a RecyclerView, filters them by search text, bolds the matched part of each name
 * and number, and raises JobPicked when a row is tapped. The full list stays in _baseJobs.
 * SetFilterFromSearchText filters it off the UI thread, and AssembleItems turns the result into a
 * position-keyed dictionary that ItemCount and OnBindViewHolder read. A version counter shared by
 * both methods discards results that a newer search has overtaken, so only the latest search
 * replaces _jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Mobile.Droid.Common
{
    public class JobPickerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Unfiltered copy of the constructor input; null becomes an empty list.
        /// </summary>
        private List<Job> _baseJobs;

        public event EventHandler<JobPickedEventArgs> JobPicked;

        public override int ItemCount => _jobs?.Count ?? 0;

        // int is just a unique id we generate for each job.
        private Dictionary<int, Job> _jobs = new Dictionary<int, Job>();
        private string _currentSearch = string.Empty;
        /// <summary>
        /// Incremented on each search and compared after every await to detect superseded work.
        /// </summary>
        private int _searchVersion;

        public JobPickerAdapter(IEnumerable<Job> jobs, IOnJobSelectedListener JobPickerListener, bool isFragment)
        {
            _baseJobs = jobs?.ToList() ?? new List<Job>();
            // Not awaited, so ItemCount is 0 until assembly finishes and NotifyDataSetChanged
            // runs.
            SetFilterFromSearchText(_currentSearch);
        }

        public JobPickerAdapter(IEnumerable<Job> jobs)
        {
            _baseJobs = jobs?.ToList() ?? new List<Job>();
            SetFilterFromSearchText(_currentSearch);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var castedHolder = (ViewHolder)holder;
            // Keys run 0..n-1 from AssembleItems, so the adapter position is the key.
            var job = _jobs[position];
            var jobName = job?.Name == null ? string.Empty : job.Name.Trim();
            var jobNumber = job?.JobNumber == null ? string.Empty : job.JobNumber.Trim();

            if (string.IsNullOrWhiteSpace(_currentSearch))
            {
                castedHolder.JobName.Text = jobName;
                castedHolder.JobNumber.Text = jobNumber;
            }
            else
            {
                // _currentSearch is already lowercased and trimmed, so this match ignores case:
                // "ab" in "Cabin" gives index 1, and characters 1–2 are bolded.
                var startIndex = jobName.ToLower().IndexOf(_currentSearch);
                if (startIndex >= 0)
                {
                    var jobNameSpan = new SpannableString(jobName);
                    jobNameSpan.SetSpan(new StyleSpan(TypefaceStyle.Bold), startIndex, startIndex + _currentSearch.Length, SpanTypes.ExclusiveExclusive);
                    castedHolder.JobName.SetText(jobNameSpan, TextView.BufferType.Spannable);
                }
                else
                {
                    castedHolder.JobName.Text = jobName;
                }

                // Filtering matches on name plus number together, so a query spanning both fields
                // can keep a row yet bold neither.
                startIndex = jobNumber.ToLower().IndexOf(_currentSearch);
                if (startIndex >= 0)
                {
                    var jobNumberSpan = new SpannableString(jobNumber);
                    jobNumberSpan.SetSpan(new StyleSpan(TypefaceStyle.Bold), startIndex, startIndex + _currentSearch.Length, SpanTypes.ExclusiveExclusive);
                    castedHolder.JobNumber.SetText(jobNumberSpan, TextView.BufferType.Spannable);
                }
                else
                {
                    castedHolder.JobNumber.Text = jobNumber;
                }
            }

            castedHolder.ItemView.Clickable = true;

            // A new listener on each bind captures this row's job.
            castedHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
            {
                JobPicked?.Invoke(this, new JobPickedEventArgs(job));
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.element_job, parent, false);
            return new ViewHolder(itemView);
        }

        public async Task SetFilterFromSearchText(string search)
        {
            // Null becomes empty; otherwise the text is lowercased and trimmed before being
            // stored.
            _currentSearch = search?.ToLower()?.Trim() ?? string.Empty;
            var currentSearch = _currentSearch;
            var version = ++_searchVersion;
            if (string.IsNullOrWhiteSpace(currentSearch))
            {
                await AssembleItems(_baseJobs);
            }
            else
            {
                // For example, "a12" keeps a job named "Roof" with number "A12", because the
                // combined text is "roof a12".
                var filteredJobs = await Task.Run(() => _baseJobs.Where(x => (x.Name + " " + x.JobNumber).ToLower().Contains(currentSearch)).ToList());
                // A newer call has started, so this stale result is dropped.
                if (version != _searchVersion)
                    return;
                await AssembleItems(filteredJobs);
            }
        }

        private async Task AssembleItems(IEnumerable<Job> jobs)
        {
            // The version is captured before the background work; if another search starts
            // meanwhile, the result is discarded.
            var version = _searchVersion;
            var assembled = await Task.Run(() =>
            {
                if (!jobs.IsNullOrEmpty())
                {
                    var index = 0;
                    // index++ numbers jobs 0, 1, 2… in enumeration order, so keys equal adapter
                    // positions.
                    return jobs.ToDictionary(_ => index++);
                }
                else
                {
                    return new Dictionary<int, Job>();
                }
            });
            if (version != _searchVersion)
                return;
            _jobs = assembled;

            // Rebinds every row because the whole dictionary was replaced.
            NotifyDataSetChanged();
        }


        private class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView JobName { get; }
            public TextView JobNumber { get; }

            public ViewHolder(View view) : base(view)
            {
                JobName = view.FindViewById<TextView>(Resource.Id.jobName);
                JobNumber = view.FindViewById<TextView>(Resource.Id.jobNumbers);
            }
        }
    }
}
