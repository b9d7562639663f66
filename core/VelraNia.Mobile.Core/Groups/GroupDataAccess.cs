/*
 * Stores groups in SQLite and keeps their employee memberships in a separate EmployeeGroup table
 * in step with each group's EmployeeIds list. Reads load groups through the base class and then
 * fill EmployeeIds from the association table. Inserts and updates all go through
 * SaveAllChildData, which writes only new or changed group rows and then reconciles the
 * associations. Deletes go through DeleteAllChildData, which removes associations before the
 * groups. Returned row counts cover group rows only, never association rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.Groups
{
    public class GroupDataAccess : SharedSQLiteDataAccess<Group>
    {
        /// <summary>
        /// Data access for the group-employee link rows. Every membership read and write goes
        /// through it.
        /// </summary>
        private readonly IDataAccess<EmployeeGroup> _employeeGroupDataAccess;

        public GroupDataAccess(IVelraNiaDatabase db, IDataAccess<EmployeeGroup> employeeGroupDataAccess) : base(db)
        {
            _employeeGroupDataAccess = employeeGroupDataAccess;
        }

        #region Get
        /// <summary>
        /// Returns a lazy sequence: the association table is queried when enumeration starts, and
        /// again on each new enumeration.
        /// </summary>
        public override IEnumerable<Group> Get()
        {
            var groups = base.Get();

            return GetAllChildData(groups);
        }

        public override IEnumerable<Group> Get(Expression<Func<Group, bool>> predicate)
        {
            var groups = base.Get(predicate);

            return GetAllChildData(groups);
        }

        /// <summary>
        /// Fills EmployeeIds with a query filtered to this one group rather than loading the whole
        /// association table. A null result from the base stays null.
        /// </summary>
        public override Group Find(Expression<Func<Group, bool>> predicate)
        {
            Group group = base.Find(predicate);

            return GetChildData(@group);
        }
        #endregion

        #region Insert
        /// <summary>
        /// Insert, InsertOrReplace, Update and their list forms differ only in the replace flag. An
        /// Insert of a group that is already stored becomes an update, and an Update of a group
        /// that is not stored becomes an insert.
        /// </summary>
        public override int Insert(Group group)
        {
            if (group == null)
                return 0;

            var groupList = new List<Group>() { @group };
            return SaveAllChildData(groupList);
        }

        public override int InsertAll(IEnumerable<Group> groupList)
        {
            // The input is copied once with ToList because the save helper enumerates it twice. A
            // lazy source would otherwise run twice and produce different objects each time.
            if (groupList.IsNullOrEmpty())
                return 0;

            return SaveAllChildData(groupList.ToList());
        }

        public override int InsertOrReplace(Group group)
        {
            if (group == null)
                return 0;

            var groupList = new List<Group>() { @group };
            return SaveAllChildData(groupList, true);
        }

        public override int InsertOrReplaceAll(IEnumerable<Group> groupList)
        {
            if (groupList.IsNullOrEmpty())
                return 0;

            return SaveAllChildData(groupList.ToList(), true);
        }
        #endregion

        #region Update
        public override int Update(Group group)
        {
            if (group == null)
                return 0;

            var groupList = new List<Group>() { @group };
            return SaveAllChildData(groupList);
        }

        public override int UpdateAll(IEnumerable<Group> groupList)
        {
            if (groupList.IsNullOrEmpty())
                return 0;

            return SaveAllChildData(groupList.ToList());
        }
        #endregion

        #region Delete
        /// <summary>
        /// Only the passed group's GroupId is used; the stored rows matching that id are what get
        /// deleted.
        /// </summary>
        public override int Delete(Group group)
        {
            if (group == null)
                return 0;

            var groupList = new List<Group>() { @group };
            return DeleteAllChildData(groupList);
        }

        public override int DeleteAll(IEnumerable<Group> groupList)
        {
            if (groupList.IsNullOrEmpty())
                return 0;

            return DeleteAllChildData(groupList);
        }
        #endregion

        #region Private Helpers
        private Group GetChildData(Group group)
        {
            if (group != null)
            {
                // A null or empty association result gives an empty list, never null.
                group.EmployeeIds = _employeeGroupDataAccess.Get(_ => _.GroupId == group.GroupId)
                    .EmptyIfNull()
                    .Select(a => a.EmployeeId)
                    .ToList();
            }

            return @group;
        }

        private IEnumerable<Group> GetAllChildData(IEnumerable<Group> groupList)
        {
            // Loads every association row once and collects employee ids by GroupId, so each group
            // needs a dictionary lookup instead of its own query.
            var employeeGroups = _employeeGroupDataAccess.Get()
                .ToSafeDictionaryOfLists(a => a.GroupId, a => a.EmployeeId);

            foreach (var group in groupList)
            {
                // Groups with no associations get a fresh empty list, so callers can enumerate
                // EmployeeIds without a null check.
                group.EmployeeIds = employeeGroups.TryGetValue(group.GroupId, out List<int> employeeIds) ? employeeIds : new List<int>();

                yield return group;
            }
        }

        /// <summary>
        /// Returns the number of group rows written by the base insert, replace or update.
        /// Association changes are not counted, so a save that changes only membership returns 0.
        /// </summary>
        private int SaveAllChildData(IEnumerable<Group> groupList, bool replace = false)
        {
            var rowCount = 0;

            // a map of group ids -> their employee ids
            var groupAssociationsDictionary = new Dictionary<int, List<int>>();
            if (!groupList.IsNullOrEmpty())
            {
                // Snapshot of all stored groups keyed by GroupId, used to split the input into new
                // groups and changed groups.
                var existingGroupDictionary = GetBase().ToNullSafeDictionary(a => a.GroupId);
                var newGroupList = new List<Group>();
                var updatedGroupList = new List<Group>();
                foreach (Group group in groupList)
                {
                    // need to associate the group's employee id with the group ids once we know what the groups were saved as
                    var groupId = group.GroupId;
                    var isNewGroup = !existingGroupDictionary.TryGetValue(groupId, out Group existingGroup);
                    // Input groups whose fields all match their stored copy go into neither list
                    // and cause no group write. Their memberships are still reconciled below.
                    if (isNewGroup)
                    {
                        newGroupList.Add(group);
                    }
                    else if (group.AreDifferent(existingGroup)) // since there are no local modifications to groups, only update if something other than the id is different
                    {
                        updatedGroupList.Add(group);
                    }
                }

                if (!newGroupList.IsNullOrEmpty())
                {
                    // The replace flag affects only new groups; changed groups always take the
                    // plain update path.
                    if (replace)
                        rowCount += base.InsertOrReplaceAll(newGroupList);
                    else
                        rowCount += base.InsertAll(newGroupList);
                }

                if (!updatedGroupList.IsNullOrEmpty())
                {
                    rowCount += base.UpdateAll(updatedGroupList);
                }

                foreach (var group in groupList)
                {
                    var groupId = group.GroupId;
                    // Dictionary.Add throws on a repeated key, so each GroupId may appear only
                    // once in the input. A null or empty EmployeeIds becomes an empty list, which
                    // removes every stored membership of that group.
                    groupAssociationsDictionary.Add(groupId,
                        group.EmployeeIds.IsNullOrEmpty()
                            ? new List<int>()
                            : group.EmployeeIds);
                }
            }

            if (!groupAssociationsDictionary.IsNullOrEmpty())
            {
                var groupAssociationDictionary = groupAssociationsDictionary;
                var dataAccess = _employeeGroupDataAccess;
                var existingGroupAssociationsDictionary = dataAccess.GetBase().ToSafeDictionaryOfLists(a => a.GroupId);
                var insertList = new List<EmployeeGroup>();
                var deleteList = new List<EmployeeGroup>();

                // Two operations need to occur here...
                // 1) Need to insert any or all new employee-group associations.
                // 2) Need to delete any employee-group associations of an existing group that are removed from the group level.
                foreach (var groupAssociation in groupAssociationDictionary)
                {
                    var groupAssociationKey = groupAssociation.Key;
                    var employeeIds = groupAssociation.Value;
                    // A group with no stored association rows counts as new here, even if its
                    // group row already existed.
                    var isNewGroup = !existingGroupAssociationsDictionary.TryGetValue(groupAssociationKey, out List<EmployeeGroup> employeeGroupList);
                    if (isNewGroup)
                    {
                        // All of these are new, add them all!
                        foreach (var id in employeeIds)
                        {
                            insertList.Add(new EmployeeGroup { EmployeeId = id, GroupId = groupAssociationKey });
                        }
                    }
                    else
                    {
                        // Example: the stored rows for group 5 hold employees 1 and 2, and the
                        // incoming list is [2, 3]. Employee 1's row is queued for deletion,
                        // employee 3 gets a new row, and employee 2's row is left alone.
                        var groupAssociationEmployeeIdHashSet = employeeIds.ToHashSet();

                        foreach (var employeeGroup in employeeGroupList)
                        {
                            // if the employee isn't in the new group id list, delete
                            if (!groupAssociationEmployeeIdHashSet.Contains(employeeGroup.EmployeeId))
                            {
                                deleteList.Add(employeeGroup);
                            }
                        }

                        // Holds the employee ids already linked to this group, so each incoming id
                        // is checked against storage once.
                        var employeeGroupSet = employeeGroupList.Select(a => a.EmployeeId).ToHashSet();
                        foreach (var id in employeeIds)
                        {
                            // the id doesn't exist in the group-employee association yet, add it
                            if (!employeeGroupSet.Contains(id))
                            {
                                insertList.Add(new EmployeeGroup { EmployeeId = id, GroupId = groupAssociationKey });
                            }
                        }
                    }
                }

                // Inserts run before deletes. The two lists never hold the same employee-group
                // pair, so their order does not change the result.
                if (!insertList.IsNullOrEmpty())
                    dataAccess.InsertAll(insertList);

                if (!deleteList.IsNullOrEmpty())
                    dataAccess.DeleteAll(deleteList);
            }

            return rowCount;
        }

        private int DeleteAllChildData(IEnumerable<Group> groupList)
        {
            var rowsDeleted = 0;
            if (!groupList.IsNullOrEmpty())
            {
                // Only the ids matter from here on: both the association rows and the group rows
                // to delete are read again from storage by GroupId.
                var groupIdHashSet = groupList.Select(a => a.GroupId).ToHashSet();
                if (!groupIdHashSet.IsNullOrEmpty())
                {
                    // SQLite limits the number of items in an IN clause, so large sets are filtered in memory instead.
                    var useEqualsPredicate = groupIdHashSet.Count < _employeeGroupDataAccess.InClauseLimit();

                    var employeeGroupList =
                        useEqualsPredicate
                            ? _employeeGroupDataAccess.GetBase(_ => groupIdHashSet.Contains(_.GroupId)).ToNullSafeList()
                            : _employeeGroupDataAccess.GetBase().EmptyIfNull().Where(a => groupIdHashSet.Contains(a.GroupId)).ToList();

                    // Association rows are deleted before the groups. The returned count comes
                    // only from the group delete below.
                    if (!employeeGroupList.IsNullOrEmpty())
                    {
                        _employeeGroupDataAccess.DeleteAll(employeeGroupList);
                    }

                    var parentGroupList =
                        useEqualsPredicate
                            ? GetBase(_ => groupIdHashSet.Contains(_.GroupId)).ToNullSafeList()
                            : GetBase().EmptyIfNull().Where(a => groupIdHashSet.Contains(a.GroupId)).ToList();

                    if (!parentGroupList.IsNullOrEmpty())
                    {
                        // Ids with no stored group add nothing, so the count can be smaller than
                        // the number of groups passed in.
                        rowsDeleted += base.DeleteAll(parentGroupList);
                    }
                }
            }
            return rowsDeleted;
        }
        #endregion
    }
}
