/*
 * Groups a job's timeline items with the job's id, name and total duration, and turns that
 * duration into hour and minute text.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public class TimelineJobItem
    {
        public TimelineJobItem(IReadOnlyCollection<TimelineDataItem> items, int jobId, string jobName, TimeSpan duration)
        {
			Items = items;
            JobId = jobId;
            JobName = jobName;
		    JobDuration = duration;
        }

		public IReadOnlyCollection<TimelineDataItem> Items { get; }
        public int JobId { get; }
        public string JobName { get; }
        public TimeSpan JobDuration { get; }

        /// <summary>
        /// A zero duration is shown as in progress. Any other duration shows only its Hours and
        /// Minutes components, so days and seconds are dropped: 1 day 2 hours 5 minutes 30 seconds
        /// displays as 2 and 5 with the hour and minute suffixes.
        /// </summary>
        public string JobDurationDisplay
        {
            get
            {
                if (JobDuration == TimeSpan.Zero)
                    return LocalizedStrings.InProgress;
                return string.Format("{0}{1} {2}{3}", JobDuration.Hours, LocalizedStrings.HourSuffix, JobDuration.Minutes, LocalizedStrings.MinuteSuffix);
            }
        }
    }
}
