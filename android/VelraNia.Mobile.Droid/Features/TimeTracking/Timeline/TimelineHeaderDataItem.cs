/*
 * Header row model carrying a job name and a ready-to-display duration string, both fixed at
 * construction.
 */
namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class TimelineHeaderDataItem : TimelineBaseDataItem
    {
        public string JobName { get; }
        public string JobDuration { get; }

        public TimelineHeaderDataItem(string jobName, string duration) : base(CellType.Header)
        {
            JobName = jobName;
            JobDuration = duration;
        }
    }
}
