/*
 * Carries the job whose details are shown, an optional comment id, and a task-selection callback
 * that is set after construction. The one-argument constructor leaves CommentId null.
 */
using System;
using VelraNia.Mobile.Domain;
using TaskCode = VelraNia.Mobile.Domain.TaskCode;

namespace VelraNia.Mobile.UI.TimeTracking.Models
{
    public class JobDetailsViewParams
    {
        public Job SelectedJob { get; set; }
        public int? CommentId { get; set; }
        public Action<TaskCode> TaskSelected { get; set; }

        public JobDetailsViewParams(Job job)
        {
            SelectedJob = job;
        }

        public JobDetailsViewParams(Job job, int? commentId)
        {
            this.SelectedJob = job;
            this.CommentId = commentId;
        }
    }
}
