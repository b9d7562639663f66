using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.CrewClock
{
    /// <summary>
    /// Wraps the shared SQLite access for CrewHistory. Reads fill CrewMemberIds from
    /// CrewMemberHistory rows. Writes save the records and then bring their child rows into line
    /// with CrewMemberIds. Deletes remove child rows before the records.
    /// </summary>
    public class CrewHistoryDataAccess : SharedSQLiteDataAccess<CrewHistory>
    {
        private readonly IDataAccess<CrewMemberHistory> _crewMemberHistoryDataAccess;

        public CrewHistoryDataAccess
        (
            IVelraNiaDatabase db,
            IDataAccess<CrewMemberHistory> crewMemberHistoryDataAccess
        ) 
        : base(db)
        {
            _crewMemberHistoryDataAccess = crewMemberHistoryDataAccess;
        }

        public override IEnumerable<CrewHistory> Get()
        {
            var result = base.Get();
            // GetAllChildData is an iterator, so the child table is read only when the result is
            // enumerated, and it is read again on every enumeration.
            return GetAllChildData(result);
        }

        public override IEnumerable<CrewHistory> Get(Expression<Func<CrewHistory, bool>> predicate)
        {
            var result = base.Get(predicate);
            return GetAllChildData(result);
        }

        public override CrewHistory Find(Expression<Func<CrewHistory, bool>> predicate)
        {
            var result = base.Find(predicate);
            return GetChildData(result);
        }

        /// <summary>
        /// Insert and Update take the same path. SaveAllChildData chooses insert or update by
        /// whether the id is already stored, so inserting a stored record updates it. The count
        /// covers crew history rows only.
        /// </summary>
        public override int Insert(CrewHistory crewHistory)
        {
            if (crewHistory == null)
            {
                return 0;
            }

            var crewHistoryList = new List<CrewHistory> {crewHistory};
            return SaveAllChildData(crewHistoryList);
        }

        public override int InsertAll(IEnumerable<CrewHistory> crewHistoryList)
        {
            // A null or empty list returns 0 without touching the database.
            return crewHistoryList.IsNullOrEmpty() ? 0 : SaveAllChildData(crewHistoryList);
        }

        public override int Update(CrewHistory crewHistory)
        {
            if (crewHistory == null)
            {
                return 0;
            }
            
            var crewHistoryList = new List<CrewHistory> {crewHistory};
            return SaveAllChildData(crewHistoryList);
        }

        public override int UpdateAll(IEnumerable<CrewHistory> crewHistoryList)
        {
            return crewHistoryList.IsNullOrEmpty() ? 0 : SaveAllChildData(crewHistoryList);
        }

        /// <summary>
        /// A null record returns 0. Otherwise child rows are removed first, then the record.
        /// </summary>
        public override int Delete(CrewHistory crewHistory)
        {
            if (crewHistory == null)
            {
                return 0;
            }

            var crewHistoryList = new List<CrewHistory> {crewHistory};
            return DeleteAllChildData(crewHistoryList);
        }

        public override int DeleteAll(IEnumerable<CrewHistory> crewHistoryList)
        {
            return crewHistoryList.IsNullOrEmpty() ? 0 : DeleteAllChildData(crewHistoryList);
        }

        #region Additional methods.

        /// <summary>
        /// Retrieve the child data for the crew history.
        /// </summary>
        /// <param name="crewHistory">
        /// The entity to retrieve the child data for.
        /// </param>
        /// <returns>
        /// The <see cref="CrewHistory"/>.
        /// </returns>
        private CrewHistory GetChildData(CrewHistory crewHistory)
        {
            if (crewHistory != null)
            {
                // A single record filters the child rows in the query instead of loading the whole
                // table. A record with no rows gets an empty list.
                crewHistory.CrewMemberIds = _crewMemberHistoryDataAccess
                    .Get(_ => _.CrewHistoryId == crewHistory.CrewHistoryId)
                    .EmptyIfNull()
                    .Select(a => a.CrewMemberId)
                    .ToList();
            }

            return crewHistory;
        }

        /// <summary>
        /// Retrieve all child data for the list of incoming <see cref="CrewHistory"/> items.
        /// </summary>
        /// <param name="crewHistoryList">
        /// The enumerable of <see cref="CrewHistory"/> instances to retrieve the child data for.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        private IEnumerable<CrewHistory> GetAllChildData(IEnumerable<CrewHistory> crewHistoryList)
        {
            // The whole child table is loaded once and grouped by CrewHistoryId, so each record is
            // a dictionary lookup rather than a query. A record with no rows gets an empty list,
            // never null.
            var crewMemberHistoryDictionary = _crewMemberHistoryDataAccess
                .Get().ToSafeDictionaryOfLists(
                    a => a.CrewHistoryId,
                    a => a.CrewMemberId);

            foreach (var crewHistory in crewHistoryList)
            {
                crewHistory.CrewMemberIds = crewMemberHistoryDictionary.TryGetValue(crewHistory.CrewHistoryId, out var crewMemberIdList) 
                    ? crewMemberIdList 
                    : new List<int>();

                yield return crewHistory;
            }
        }

        /// <summary>
        /// Saves all child data for the list of incoming <see cref="CrewHistory"/> items.
        /// Returns the number of crew history records that were inserted or updated.
        /// </summary>
        /// <param name="crewHistoryList">
        /// The enumerable of <see cref="CrewHistory"/> instances to save all child data for.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private int SaveAllChildData(IEnumerable<CrewHistory> crewHistoryList)
        {
            // Counts only CrewHistory rows written. Child inserts and deletes are not included.
            var crewHistoryUpdates = 0;

            //  Create a dictionary of all additional crew members per crew history to use to sync up with the DB.

            var crewMemberChildDictionary = new Dictionary<int, List<int>>();

            if (crewHistoryList.IsNullOrEmpty() == false)
            {
                //  Create a dictionary for all crew history records currently in the database.
                
                var crewHistoryDictionary = GetBase().ToNullSafeDictionary(_ => _.CrewHistoryId);

                //  Create a list of inserts and updates for the current crew history records.

                var insertList = new List<CrewHistory>();
                var updateList = new List<CrewHistory>();

                foreach (var crewHistory in crewHistoryList)
                {
                    var crewHistoryId = crewHistory.CrewHistoryId;

                    // Unknown ids are inserted. Known ids are written only when AreDifferent
                    // reports a change, so unchanged records cost no write and add nothing to the
                    // count.
                    if (crewHistoryDictionary.TryGetValue(crewHistoryId, out var existingCrewHistory) == false)
                    {
                        insertList.Add(crewHistory);
                    }
                    else if (existingCrewHistory.AreDifferent(crewHistory))
                    {
                        updateList.Add(crewHistory);
                    }
                }

                //  Persist the new and updated crew history records.

                if (insertList.IsNullOrEmpty() == false)
                {
                    crewHistoryUpdates += base.InsertAll(insertList);
                }

                if (updateList.IsNullOrEmpty() == false)
                {
                    crewHistoryUpdates += base.UpdateAll(updateList);
                }

                //  Add all child crew history records to the dictionary for later syncing.

                foreach (var crewHistory in crewHistoryList)
                {
                    var crewHistoryId = crewHistory.CrewHistoryId;
                    // Dictionary.Add throws if the list holds the same CrewHistoryId twice. Null
                    // CrewMemberIds counts as an empty list, which removes every stored child row
                    // for that record.
                    crewMemberChildDictionary.Add(crewHistoryId, crewHistory.CrewMemberIds ?? new List<int>());
                }
            }

            //  Perform the crew member history data sync portion.

            if (crewMemberChildDictionary.IsNullOrEmpty() == false)
            {
                //  Get the entire list of crew member history data and group them by crew history id so that we can get the list of child items for each of the history records.
                
                var crewMemberHistoryDictionary =
                    _crewMemberHistoryDataAccess.GetBase().ToSafeDictionaryOfLists(
                        a => a.CrewHistoryId);

                //  Create lists of crew member history records that need to be inserted or deleted for syncing with the database.

                var insertCrewHistoryChildList = new List<CrewMemberHistory>();
                var deleteCrewHistoryChildList = new List<CrewMemberHistory>();

                // Every listed record is synced, even one whose own row was unchanged, because
                // only its member ids may have changed.
                foreach (var kvp in crewMemberChildDictionary)
                {
                    var crewHistoryId = kvp.Key;
                    var updatedCrewHistoryCrewMemberIdList = kvp.Value;

                    if (crewMemberHistoryDictionary.TryGetValue(crewHistoryId, out var currentCrewHistoryCrewMemberIdList) == false)
                    {
                        //  None of the records are in the database, so we will add them all.
                        
                        foreach (var crewMemberId in updatedCrewHistoryCrewMemberIdList)
                        {
                            insertCrewHistoryChildList.Add(new CrewMemberHistory
                            {
                                CrewHistoryId = crewHistoryId,
                                CrewMemberId = crewMemberId
                            });
                        }
                    }
                    else
                    {
                        //  Calculate the list of insert and delete tasks for this crew history.
                        
                        var updatedCrewMemberIdHashSet = updatedCrewHistoryCrewMemberIdList.ToHashSet();
                        
                        // Worked example: stored members {1, 2, 3} and updated {2, 3, 4} delete
                        // the row for 1, insert a row for 4, and leave 2 and 3 untouched.
                        foreach (var currentCrewHistoryCrewMemberId in currentCrewHistoryCrewMemberIdList)
                        {
                            if (updatedCrewMemberIdHashSet.Contains(currentCrewHistoryCrewMemberId.CrewMemberId) == false)
                            {
                                deleteCrewHistoryChildList.Add(currentCrewHistoryCrewMemberId);
                            }
                        }

                        //  Create a list to check crew member history records against.
                        
                        var currentCrewMemberIdHashSet = currentCrewHistoryCrewMemberIdList
                            .Select(_ => _.CrewMemberId)
                            .ToHashSet();
                        
                        //  See which crew members are unique between the existing and updated lists.
                        
                        foreach (var updatedCrewHistoryCrewMemberId in updatedCrewHistoryCrewMemberIdList)
                        {
                            if (currentCrewMemberIdHashSet.Contains(updatedCrewHistoryCrewMemberId) == false)
                            {
                                insertCrewHistoryChildList.Add(new CrewMemberHistory
                                {
                                    CrewHistoryId = crewHistoryId,
                                    CrewMemberId = updatedCrewHistoryCrewMemberId
                                });
                            }
                        }
                    }
                }
                
                //  Perform the crew member database syncing.
                
                if (insertCrewHistoryChildList.IsNullOrEmpty() == false)
                {
                    // Child inserts run before deletes. Their return values are not added to the
                    // count.
                    _crewMemberHistoryDataAccess.InsertAll(insertCrewHistoryChildList);
                }

                if (deleteCrewHistoryChildList.IsNullOrEmpty() == false)
                {
                    _crewMemberHistoryDataAccess.DeleteAll(deleteCrewHistoryChildList);
                }
            }

            return crewHistoryUpdates;
        }

        /// <summary>
        /// Deletes all child data for the incoming list of <see cref="CrewHistory"/> items.
        /// </summary>
        /// <param name="crewHistoryList">
        /// The enumerable of <see cref="CrewHistory"/> instances to delete all child data for.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private int DeleteAllChildData(IEnumerable<CrewHistory> crewHistoryList)
        {
            var crewHistoryUpdates = 0;

            if (crewHistoryList.IsNullOrEmpty() == false)
            {
                // Duplicate records collapse to one id. Ids not found in the table are skipped and
                // not counted.
                var crewHistoryIdHashSet = crewHistoryList
                    .Select(_ => _.CrewHistoryId)
                    .ToHashSet();

                if (crewHistoryIdHashSet.IsNullOrEmpty() == false)
                {
                    //  If there are fewer ids than the in-clause limit, then query with an in-clause.
                    //  Otherwise, load all records and filter them in memory.
                    
                    var useInClause = crewHistoryIdHashSet.Count < _crewMemberHistoryDataAccess.InClauseLimit();

                    //  Remove all crew member history child data for the crew history records.
                    
                    var crewMemberList = useInClause
                        ? _crewMemberHistoryDataAccess.GetBase(_ => crewHistoryIdHashSet.Contains(_.CrewHistoryId)).ToNullSafeList()
                        : _crewMemberHistoryDataAccess.GetBase().EmptyIfNull().Where(a => crewHistoryIdHashSet.Contains(a.CrewHistoryId)).ToList();

                    // Child rows are deleted before their crew history records, so no row is left
                    // pointing at a removed record.
                    if (crewMemberList.IsNullOrEmpty() == false)
                    {
                        _crewMemberHistoryDataAccess.DeleteAll(crewMemberList);
                    }

                    //  Remove the crew history records themselves.

                    var crewHistoryListToDelete = useInClause
                        ? GetBase(_ => crewHistoryIdHashSet.Contains(_.CrewHistoryId)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => crewHistoryIdHashSet.Contains(a.CrewHistoryId)).ToList();

                    if (crewHistoryListToDelete.IsNullOrEmpty() == false)
                    {
                        crewHistoryUpdates += base.DeleteAll(crewHistoryListToDelete);
                    }
                }
            }

            return crewHistoryUpdates;
        }

        #endregion
    }

}
