/*
 * A list of items that also carries a group title and type. The search filter rebuilds these from
 * matching items, and the constructor copies the items in with AddRange.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.TimeTracking.Models
{
    public class JobTaskGroup<T> : List<T> where T : class
    {
        public string GroupTitle { get; }

        public JobTaskGroupType GroupType { get; }

        public JobTaskGroup(string title, JobTaskGroupType groupType, IEnumerable<T> data)
        {
            GroupType = groupType;
            this.GroupTitle = title;
            this.AddRange(data);
        }
    }
}
