/*
 * Wraps one GPS track point as a timeline cell of CellType.GpsTrakItem and keeps a reference to
 * the section item it belongs to.
 */
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    internal class GpsTrakDataItem : TimelineBaseDataItem
    {
        public GpsTrakDataItem(GpsTrakItem item, GpsTrakSectionDataItem section) : base(CellType.GpsTrakItem)
        {
            DataItem = item;
            ParentSection = section;
        }

        public GpsTrakItem DataItem { get; }
        public GpsTrakSectionDataItem ParentSection { get; }
    }
}
