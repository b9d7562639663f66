/*
 * Returns an employee's jobs in one awaited call, as a named tuple of nearby, recently used and
 * all jobs.
 */
using VelraNia.Mobile.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Helpers
{
    public interface IJobHelper
    {
        Task<(IEnumerable<Job> NearbyList, IEnumerable<Job> RecentlyUsedList, IEnumerable<Job> AllList)> GetGroupedJobsForEmployee();
    }
}
