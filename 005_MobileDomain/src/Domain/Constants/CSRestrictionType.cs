namespace VelraNia.Mobile.Domain
{
    public enum CSRestrictionType
    {
        None = 0,
        Grant = 1,
        Deny = 2
    }
}
