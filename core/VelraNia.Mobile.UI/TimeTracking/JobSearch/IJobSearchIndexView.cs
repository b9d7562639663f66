using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.JobSearch
{
    /// <summary>
    /// Job search over the same JobPickerItem type as the job picker. It also implements
    /// ICommunicationChildView.
    /// </summary>
    public interface IJobSearchIndexView : IPickerViewGeneric<JobPickerItem>, IView, ICommunicationChildView
    {
        public IObservable<object> CancelTapped { get; }

        void PushJobDetailsView(JobDetailsViewParams paramz);

        /// <summary>
        /// Shows or hides the embedded search bar.
        /// </summary>
        /// <param name="isEmbeddedSearchBarVisible">A value indicating whether the embedded search bar is visible.</param>
        void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = false);

        /// <summary>
        /// Called without an argument, this turns swipe refresh on.
        /// </summary>
        void IsSwipeRefreshLayout(bool isSwipeRefreshLayout = true);
    }
}
