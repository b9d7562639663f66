/*
 * Timeline row that wraps one TimelineDataItem as a clock event, tagged with CellType.ClockEvent.
 */
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class ClockCellDataItem : TimelineBaseDataItem
    {
        public TimelineDataItem DataItem { get; }

        public ClockCellDataItem(TimelineDataItem item) : base(CellType.ClockEvent)
        {
            DataItem = item;
        }
    }
}
