/*
 * Restriction kinds with three distinct values. The later names are aliases; for example,
 * ListedGroups and OnlyRestrictedTasks both equal 1.
 */
namespace VelraNia.Mobile.Domain
{
    public enum CSRestrictionType
    {
        None = 0,
        Restricted = 1,
        Excluded = 2,
        Unrestricted = None,
        ListedGroups = Restricted,
        NotListedGroups = Excluded,
        OnlyRestrictedTasks = Restricted,
        AllExceptRestrictedTasks = Excluded
    }
}
