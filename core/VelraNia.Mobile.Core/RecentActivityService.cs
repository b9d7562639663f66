/*
 * Keeps short, newest-first lists of recently used and recently viewed items per association type,
 * stored as RecentActivity records keyed by either an integer id or a Guid. Every read and write
 * first passes through GetMaxRecords, which sorts the matching records by DateTimeRecorded and
 * deletes any beyond the configured maximum, so even a read trims the store. SetRecords refreshes
 * the timestamp of items already in the kept list and inserts records for the rest. The public
 * methods wrap this synchronous data-access work in Task.Run so callers await it off the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    public class RecentActivityService : IRecentActivityService
    {
        #region Constants

        /// <summary>
        /// Default for how many entries a Get call returns when the caller passes no count.
        /// </summary>
        private const int DEFAULT_COUNT = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Upper bound on records kept per association type and date-time type; set once by the
        /// constructor and not validated, so zero or less makes every read delete all matching
        /// records and return none.
        /// </summary>
        private readonly int _maxCount;

        private readonly IDataAccess<RecentActivity> _recentActivityDa;

        #endregion

        #region Constructors

        public RecentActivityService(int maxCount, IDataAccess<RecentActivity> recentActivityDa)
        {
            _maxCount = maxCount;

            _recentActivityDa = recentActivityDa;
        }

        #endregion

        #region Interface Members

        /// <summary>
        /// Returns up to count integer ids, newest first. Take runs before the HasValue filter, so
        /// records that carry only a Guid still use up slots: with count 3 and the newest three
        /// records being id, Guid, id, only two ids come back.
        /// </summary>
        public Task<IEnumerable<int>> GetRecentlyUsed(RecentActivityAssociationType associationType, int count = DEFAULT_COUNT)
        {
            return Task.Run(() =>
            {
                var maxRecords = GetMaxRecords( associationType, RecentActivityDateTimeType.Used );

                // ToList runs the whole query inside the task, so the returned sequence is already
                // filled and no store access happens later on the caller's thread.
                return maxRecords
                        .Take(count)
                        .EmptyIfNull()
                        .Where(a => a.AssociationId.HasValue)
                        .Select(a => a.AssociationId.Value)
                        .ToList()
                        .AsEnumerable();
            });
        }

        /// <summary>
        /// Same as GetRecentlyUsed but yields the Guid keys and skips records that hold only an
        /// integer id.
        /// </summary>
        public Task<IEnumerable<Guid>> GetRecentlyUsedGuids(RecentActivityAssociationType associationType, int count = DEFAULT_COUNT)
        {
            return Task.Run(() =>
            {
                var maxRecords = GetMaxRecords( associationType, RecentActivityDateTimeType.Used );

                return maxRecords
                        .Take(count)
                        .EmptyIfNull()
                        .Where(a => a.AssociationGuid.HasValue)
                        .Select(a => a.AssociationGuid.Value)
                        .ToList()
                        .AsEnumerable();
            });
        }

        /// <summary>
        /// Same as GetRecentlyUsed but reads the Viewed records of the association type.
        /// </summary>
        public Task<IEnumerable<int>> GetRecentlyViewed(RecentActivityAssociationType associationType, int count = DEFAULT_COUNT)
        {
            return Task.Run(() =>
            {
                var maxRecords = GetMaxRecords( associationType, RecentActivityDateTimeType.Viewed );

                return maxRecords
                        .Take(count)
                        .EmptyIfNull()
                        .Where(a => a.AssociationId.HasValue)
                        .Select(a => a.AssociationId.Value)
                        .ToList()
                        .AsEnumerable();
            });
        }

        /// <summary>
        /// Guid form of GetRecentlyViewed.
        /// </summary>
        public Task<IEnumerable<Guid>> GetRecentlyViewedGuids(RecentActivityAssociationType associationType, int count = DEFAULT_COUNT)
        {
            return Task.Run(() =>
            {
                var maxRecords = GetMaxRecords( associationType, RecentActivityDateTimeType.Viewed );

                return maxRecords
                        .Take(count)
                        .EmptyIfNull()
                        .Where(a => a.AssociationGuid.HasValue)
                        .Select(a => a.AssociationGuid.Value)
                        .ToList()
                        .AsEnumerable();
            });
        }

        /// <summary>
        /// The four setters differ only in the date-time type they pass and in which of the two key
        /// lists they fill; the other list goes to SetRecords as null.
        /// </summary>
        public Task<bool> SetRecentlyUsed(RecentActivityAssociationType associationType, IEnumerable<int> recentIdList)
        {
            return Task.Run(() => SetRecords(associationType, RecentActivityDateTimeType.Used, recentIdList, null));
        }

        public Task<bool> SetRecentlyUsed(RecentActivityAssociationType associationType, IEnumerable<Guid> recentGuidList)
        {
            return Task.Run(() => SetRecords(associationType, RecentActivityDateTimeType.Used, null, recentGuidList));
        }

        public Task<bool> SetRecentlyViewed(RecentActivityAssociationType associationType, IEnumerable<int> recentIdList)
        {
            return Task.Run(() => SetRecords(associationType, RecentActivityDateTimeType.Viewed, recentIdList, null));
        }

        public Task<bool> SetRecentlyViewed(RecentActivityAssociationType associationType, IEnumerable<Guid> recentGuidList)
        {
            return Task.Run(() => SetRecords(associationType, RecentActivityDateTimeType.Viewed, null, recentGuidList));
        }

        #endregion

        #region Function

        /// <summary>
        /// Loads every record for the association and date-time type, newest first, deletes the
        /// surplus and returns the rest. For example, with a maximum of 5 and 7 stored records, the
        /// two oldest are deleted and the five newest are returned.
        /// </summary>
        private IEnumerable<RecentActivity> GetMaxRecords(RecentActivityAssociationType associationType, RecentActivityDateTimeType dateTimeType)
        {
            // The enum values are stored and compared as byte codes, so the filter compares
            // against these casts.
            var associationTypeByte = ( byte ) associationType;

            var dateTimeTypeByte = ( byte ) dateTimeType;

            var allRecords = 	_recentActivityDa
                                .Get(@_ => @_.AssociationTypeCode == associationTypeByte && @_.DateTimeTypeCode == dateTimeTypeByte )
                                .OrderByDescending(a => a.DateTimeRecorded)
                                .ToList();

            // Pruning happens only when the count is above the limit; the deletion goes straight
            // to the store, so a read has a write side effect.
            if( allRecords.Count > _maxCount )
            {
                var recordsToDelete = 	allRecords
                                        .Skip(_maxCount)
                                        .ToList();

                if( !recordsToDelete.IsNullOrEmpty() )
                {
                    _recentActivityDa.DeleteAll(recordsToDelete);
                }
            }

            // This is a lazy view over the in-memory list, so later enumerations in SetRecords
            // read the same records without querying the store again.
            return allRecords.Take(_maxCount);
        }

        /// <summary>
        /// Marks the given keys as the newest activity. For example, if the kept records hold ids 4
        /// and 9 and the list is 9 and 12, record 9 gets the current time and is updated while 12
        /// is inserted as a new record. Records added here can push the total past the limit; the
        /// next GetMaxRecords call trims them.
        /// </summary>
        private bool SetRecords(RecentActivityAssociationType associationType, RecentActivityDateTimeType dateTimeType, IEnumerable<int> recentIdList, IEnumerable<Guid> recentGuidList)
        {
            var maxRecords = GetMaxRecords( associationType, dateTimeType );

            // One timestamp for the whole batch, so every refreshed and inserted record sorts
            // together as the newest.
            var newDateTime = DateTime.UtcNow;

            var updateList  = new List<RecentActivity>();

            // Matching uses only the kept records; any record pruned by GetMaxRecords above is
            // already gone and will be inserted again below if its key is listed.
            if( !recentIdList.IsNullOrEmpty() )
            {
                var recentIdHashSet =   recentIdList.ToHashSet();

                updateList.AddRange(    maxRecords
                                        .Where(a => a.AssociationId.HasValue && recentIdHashSet.Contains(a.AssociationId.Value) )
                                        .ToList() );
            }

            if( !recentGuidList.IsNullOrEmpty() )
            {
                var recentGuidHashSet = recentGuidList.ToHashSet();

                updateList.AddRange( maxRecords
                                    .Where(a => a.AssociationGuid.HasValue && recentGuidHashSet.Contains(a.AssociationGuid.Value))
                                    .ToList());
            }

            // Changing DateTimeRecorded on the loaded objects alone does not persist it; UpdateAll
            // writes the batch back.
            if( !updateList.IsNullOrEmpty() )
            {
                foreach( var record in updateList )
                {
                    record.DateTimeRecorded = newDateTime;
                }

                _recentActivityDa.UpdateAll(updateList);
            }

            // The existing keys here come from the same kept records the update step used, so a
            // key is either refreshed above or inserted here, never both.
            var insertList = new List<RecentActivity>();

            if( !recentIdList.IsNullOrEmpty() )
            {
                var overlapIdHashSet =  maxRecords
                                        .Where(a => a.AssociationId.HasValue)
                                        .Select(a => a.AssociationId.Value)
                                        .ToHashSet();

                // Keys are taken from the caller's list as given and are not de-duplicated, so a
                // new key listed twice produces two records.
                var noOverlapIdList =   recentIdList
                                        .Where(a => !overlapIdHashSet.Contains(a))
                                        .ToList();

                if( !noOverlapIdList.IsNullOrEmpty() )
                {
                    foreach( var id in noOverlapIdList )
                    {
                        insertList.Add( new RecentActivity()
                        {
                            AssociationId = id,
                            AssociationType = associationType,
                            DateTimeType = dateTimeType,
                            DateTimeRecorded = newDateTime
                        } );
                    }
                }
            }

            if( !recentGuidList.IsNullOrEmpty() )
            {
                var overlapGuidHashSet =    maxRecords
                                            .Where(a => a.AssociationGuid.HasValue)
                                            .Select(a => a.AssociationGuid.Value)
                                            .ToHashSet();

                var noOverlapGuidList = recentGuidList
                                        .Where(a => !overlapGuidHashSet.Contains(a))
                                        .ToList();

                if( !noOverlapGuidList.IsNullOrEmpty() )
                {
                    foreach( var guid in noOverlapGuidList )
                    {
                        insertList.Add( new RecentActivity()
                        {
                            AssociationGuid = guid,
                            AssociationType = associationType,
                            DateTimeType = dateTimeType,
                            DateTimeRecorded = newDateTime
                        } );
                    }
                }
            }

            if( !insertList.IsNullOrEmpty() )
            {
                _recentActivityDa.InsertAll(insertList);
            }

            // The result is true whenever the method returns; failures from the data access are
            // not caught here and reach the caller through the task.
            return true;
        }

        #endregion
    }
}
