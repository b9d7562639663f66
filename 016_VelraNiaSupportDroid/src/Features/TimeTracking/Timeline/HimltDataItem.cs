namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    internal class HimltDataItem : TimelineBaseDataItem
    {
        public HimltDataItem() : base(CellType.Himlt)
        {

        }
    }
}
