/*
 * Groupings for listed jobs and tasks: nearby, recently used, or all.
 */
namespace VelraNia.Mobile.UI.TimeTracking.Models
{
    public enum JobTaskGroupType
    {
        Nearby,
        RecentlyUsed,
        All
    }
}
