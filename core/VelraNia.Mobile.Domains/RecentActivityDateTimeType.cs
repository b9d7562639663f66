/*
 * Byte-backed kinds 1 and 2, stored by RecentActivity as DateTimeTypeCode.
 */
namespace VelraNia.Mobile.Domains
{
    public enum RecentActivityDateTimeType : byte
    {
        Viewed = 1,
        Used = 2
    }
}
