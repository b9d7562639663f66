namespace VelraNia.Mobile.Domains
{
    public enum RecentActivityDateTimeType : byte
    {
        VIEWED = 1,
        USED = 2
    }
}
