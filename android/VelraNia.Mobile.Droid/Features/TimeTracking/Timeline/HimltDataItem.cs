/*
 * Marks a Himlt row; it carries nothing beyond its CellType.
 */
namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    internal class HimltDataItem : TimelineBaseDataItem
    {
        public HimltDataItem() : base(CellType.Himlt)
        {

        }
    }
}
