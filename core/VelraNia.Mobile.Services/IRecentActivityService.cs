/*
 * Declares per-association-type storage of recently used and recently viewed items, each in int-id
 * and Guid forms. Getters take a count, and setters take the full list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domains;

namespace VelraNia.Mobile.Services
{
    public interface IRecentActivityService
    {
        /// <summary>
        /// This is the count the four getters use when the caller passes none. As an interface
        /// constant, callers reach it as IRecentActivityService.DEFAULT_COUNT.
        /// </summary>
        public const int DEFAULT_COUNT = 3;

        Task<IEnumerable<int>> GetRecentlyUsed(RecentActivityAssociationType type, int count = DEFAULT_COUNT);

        Task<IEnumerable<Guid>> GetRecentlyUsedGuids(RecentActivityAssociationType type, int count = DEFAULT_COUNT);

        Task<bool> SetRecentlyUsed(RecentActivityAssociationType type, IEnumerable<int> recentIdList);

        Task<bool> SetRecentlyUsed(RecentActivityAssociationType type, IEnumerable<Guid> recentGuidList);

        Task<IEnumerable<int>> GetRecentlyViewed(RecentActivityAssociationType type, int count = DEFAULT_COUNT);

        Task<IEnumerable<Guid>> GetRecentlyViewedGuids(RecentActivityAssociationType type, int count = DEFAULT_COUNT);

        Task<bool> SetRecentlyViewed(RecentActivityAssociationType type, IEnumerable<int> recentIdList);

        Task<bool> SetRecentlyViewed(RecentActivityAssociationType type, IEnumerable<Guid> recentGuidList);
    }
}
