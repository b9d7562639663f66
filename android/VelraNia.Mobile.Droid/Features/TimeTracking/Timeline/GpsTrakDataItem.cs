/*
 * Timeline row for one GPS trak point, holding that point and a reference back to the section that
 * created it, with the GpsTrakItem cell type.
 */
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
	internal class GpsTrakDataItem : TimelineBaseDataItem
	{
		public GpsTrakItem DataItem { get; }
		public GpsTrakSectionDataItem ParentSection { get; }

		public GpsTrakDataItem(GpsTrakItem item, GpsTrakSectionDataItem section) : base(CellType.GpsTrakItem)
		{
			DataItem = item;
            ParentSection = section;
		}
	}
}
