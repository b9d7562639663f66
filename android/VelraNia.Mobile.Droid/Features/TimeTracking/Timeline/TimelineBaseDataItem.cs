/*
 * Base for every timeline row model: a fixed CellType chosen by each subclass plus a mutable
 * selection flag.
 */
namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class TimelineBaseDataItem
    {
        public CellType Type { get; }
        public bool IsSelected { get; set; }

        public TimelineBaseDataItem(CellType cellType)
        {
            Type = cellType;
        }
    }
}
