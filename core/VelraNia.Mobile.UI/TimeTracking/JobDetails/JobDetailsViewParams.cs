/*
 * Holds navigation inputs for the job details screen. The constructors chain, so each one starts
 * from the job-only form, which sets SelectTabId to 0, and then adds a comment id, a task-selected
 * callback and a tab id in turn. IsPushedFromCustomerDetails is get-only and is set only by its
 * own constructor.
 */
using System;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.JobDetails
{
    public class JobDetailsViewParams 
    {
        public Job SelectedJob { get; set; }
        public int? CommentId { get; set; }
        public bool IsPushedFromCustomerDetails { get; }
        public int SelectTabId { get; set; }
        public Action<TaskCode> TaskSelected { get; set; }
        public int? TaskId { get; set; }

        public JobDetailsViewParams(Job job)
        {
            SelectedJob = job;
            SelectTabId = 0;
        }
        
        public JobDetailsViewParams(Job job, int? commentId) : this(job)
        {
            CommentId = commentId;
        }

        public JobDetailsViewParams(Job job, bool isPushedFromCustomerDetails) : this(job)
        {
            IsPushedFromCustomerDetails = isPushedFromCustomerDetails;
        }

        public JobDetailsViewParams(Job job, int? commentId, Action<TaskCode> taskSelected) : this(job,commentId)
        {
            TaskSelected = taskSelected;
        }
        
        /// <summary>
        /// Example: (job, 12, callback, 2) sets SelectedJob and tab 0, then CommentId 12, then
        /// TaskSelected, and finally replaces the tab with 2.
        /// </summary>
        public JobDetailsViewParams(Job job, int? commentId, Action<TaskCode> taskSelected, int selectedTabId) : this(job,commentId,taskSelected)
        {
            SelectTabId = selectedTabId;
        }

    }
}
