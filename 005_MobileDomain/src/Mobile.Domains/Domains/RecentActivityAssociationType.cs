namespace VelraNia.Mobile.Domains
{
    public enum RecentActivityAssociationType : byte
    {
        JOB = 1,
        TASK = 2,
        COMMENT = 3,
        CUSTOMER = 4,
        CONTACT = 5,
        EMPLOYEE = 6,
        ATTACHMENT = 7
    }
}
