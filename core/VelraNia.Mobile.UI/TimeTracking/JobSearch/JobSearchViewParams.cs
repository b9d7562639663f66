/*
 * Holds the job search picker settings: the shared picker callbacks plus two read-only flags and a
 * settable callback that takes a task code and a job.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;

namespace VelraNia.Mobile.UI.TimeTracking.JobSearch
{
    public class JobSearchViewParams : PickerParamsBase<JobPickerItem>
    {
        /// <summary>
        /// Unlike the two flags, this can be assigned after construction.
        /// </summary>
        public Action<TaskCode, Job> TaskSelected { get; set; }
        public bool ShowEmbeddedSearchBar { get; }
        public bool ShowSwipeRefreshLayout { get; }

        /// <summary>
        /// The embedded search bar defaults to hidden and swipe refresh defaults to on, the reverse
        /// of the job picker's default for the search bar.
        /// </summary>
        public JobSearchViewParams(Func<Task<IEnumerable<JobPickerItem>>> getData,
            Action<JobPickerItem> itemSelected,
            Action<string> searchTextChanged,
            Func<Task<bool>> dataRefreshed,
            bool showEmbeddedSearchBar = false,
            bool showSwipeRefreshLayout = true,
            string initialSearchText = null,
            PickerType pickerType = PickerType.JobSearch
            )
            : base(getData, itemSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        {
            ShowEmbeddedSearchBar = showEmbeddedSearchBar;
            ShowSwipeRefreshLayout = showSwipeRefreshLayout;
        }
    }
}
