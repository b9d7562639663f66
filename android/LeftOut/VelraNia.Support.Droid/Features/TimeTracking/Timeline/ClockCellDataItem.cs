/*
 * Wraps one timeline entry as a clock-event cell for the timeline list; the base constructor tags
 * it with CellType.ClockEvent.
 */
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    internal class ClockCellDataItem : TimelineBaseDataItem
    {
        public ClockCellDataItem(TimelineDataItem item) : base(CellType.ClockEvent)
        {
            DataItem = item;
        }

        public TimelineDataItem DataItem { get; }
    }
}
