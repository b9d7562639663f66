/*
 * Stores TaskCode rows in SQLite together with two child tables that list, per TaskId, the
 * restricted group ids and the restricted employee ids. Reads from the base class pass through
 * GetChildData or GetAllChildData, which fill RestrictedGroupIds and RestrictedEmployeeIds from
 * the two injected child data accesses. Insert, Update and their list forms all go to
 * SaveAllChildData. It decides per task whether to insert, update or skip, then brings the child
 * rows in line with the incoming id lists. Delete and DeleteAll go to DeleteAllChildData, which
 * removes child rows before the task rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.Tasks
{
    public class TaskDataAccess : SharedSQLiteDataAccess<TaskCode>
    {
        /// <summary>
        /// Child-table accessors, linked back to TaskCode by TaskId; they are read and written only
        /// through the private helpers below.
        /// </summary>
        private readonly IDataAccess<TaskRestrictionGroup> _taskRestrictionGroupDataAccess;
        private readonly IDataAccess<TaskRestrictionEmployee> _taskRestrictionEmployeeDataAccess;

        public TaskDataAccess(
            IVelraNiaDatabase db,
            IDataAccess<TaskRestrictionGroup> taskRestrictionGroupDataAccess,
            IDataAccess<TaskRestrictionEmployee> taskRestrictionEmployeeDataAccess)
            : base(db)
        {
            _taskRestrictionGroupDataAccess = taskRestrictionGroupDataAccess;
            _taskRestrictionEmployeeDataAccess = taskRestrictionEmployeeDataAccess;
        }

        /// <summary>
        /// The returned sequence is lazy because GetAllChildData is an iterator. The child tables
        /// are queried, and the TaskCode objects filled, only when the caller enumerates, and again
        /// on every enumeration.
        /// </summary>
        public override IEnumerable<TaskCode> Get()
        {
            var taskCodeList = base.Get();
            return GetAllChildData(taskCodeList);
        }

        public override IEnumerable<TaskCode> Get(Expression<Func<TaskCode, bool>> predicate)
        {
            var taskCodeList = base.Get(predicate);
            return GetAllChildData(taskCodeList);
        }

        /// <summary>
        /// Find may yield null; GetChildData then returns it unchanged, so callers still see null
        /// for no match. Unlike the list reads, this runs two child queries filtered to the single
        /// task.
        /// </summary>
        public override TaskCode Find(Expression<Func<TaskCode, bool>> predicate)
        {
            var taskCode = base.Find(predicate);
            return GetChildData(taskCode);
        }

        /// <summary>
        /// Insert and Update share one path, and SaveAllChildData checks the stored rows itself. An
        /// Insert of an existing TaskId becomes an update, or nothing if unchanged, and an Update
        /// of an unknown TaskId becomes an insert. A null task returns 0 without touching storage.
        /// </summary>
        public override int Insert(TaskCode taskCode)
        {
            if (taskCode == null)
            {
                return 0;
            }

            var taskCodeList = new List<TaskCode> { taskCode };
            return SaveAllChildData(taskCodeList);
        }

        /// <summary>
        /// Null or empty input returns 0. The list is materialised once because SaveAllChildData
        /// enumerates it more than once.
        /// </summary>
        public override int InsertAll(IEnumerable<TaskCode> taskCodeList)
        {
            if (taskCodeList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(taskCodeList.ToList());
        }

        public override int Update(TaskCode taskCode)
        {
            if (taskCode == null)
            {
                return 0;
            }

            var taskCodeList = new List<TaskCode> { taskCode };
            return SaveAllChildData(taskCodeList);
        }

        public override int UpdateAll(IEnumerable<TaskCode> taskCodeList)
        {
            if (taskCodeList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(taskCodeList.ToList());
        }

        public override int Delete(TaskCode taskCode)
        {
            if (taskCode == null)
            {
                return 0;
            }

            var taskCodeList = new List<TaskCode> { taskCode };
            return DeleteAllChildData(taskCodeList);
        }

        /// <summary>
        /// Unlike InsertAll, the sequence is passed on as is; DeleteAllChildData enumerates it only
        /// to test for items and to collect ids.
        /// </summary>
        public override int DeleteAll(IEnumerable<TaskCode> taskCodeList)
        {
            if (taskCodeList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(taskCodeList);
        }

        private TaskCode GetChildData(TaskCode taskCode)
        {
            if (taskCode != null)
            {
                // One filtered query per child table for this task; a null result from Get becomes
                // an empty list, not a null property.
                taskCode.RestrictedGroupIds = _taskRestrictionGroupDataAccess.Get(_ => _.TaskId == taskCode.TaskId).EmptyIfNull()
                    .Select(a => a.GroupId).ToList();

                taskCode.RestrictedEmployeeIds = _taskRestrictionEmployeeDataAccess.Get(_ => _.TaskId == taskCode.TaskId).EmptyIfNull()
                    .Select(a => a.EmployeeId).ToList();
            }

            return taskCode;
        }

        private IEnumerable<TaskCode> GetAllChildData(IEnumerable<TaskCode> taskCodeList)
        {
            // Loads every row of both child tables once and groups the ids by TaskId, so filling N
            // tasks costs two queries instead of 2N. Tasks with no child rows get a fresh empty
            // list rather than null.
            var taskRestrictionGroupTable = _taskRestrictionGroupDataAccess.Get().ToSafeDictionaryOfLists(a => a.TaskId, a => a.GroupId);
            var taskRestrictionEmployeeTable = _taskRestrictionEmployeeDataAccess.Get().ToSafeDictionaryOfLists(a => a.TaskId, a => a.EmployeeId);

            foreach (var taskCode in taskCodeList)
            {
                taskCode.RestrictedGroupIds = taskRestrictionGroupTable.TryGetValue(taskCode.TaskId, out var restrictionGroupIds) ? restrictionGroupIds : new List<int>();
                taskCode.RestrictedEmployeeIds = taskRestrictionEmployeeTable.TryGetValue(taskCode.TaskId, out var restrictionEmployeeIds) ? restrictionEmployeeIds : new List<int>();
                yield return taskCode;
            }
        }

        /// <summary>
        /// Returns only the count of TaskCode rows inserted plus updated, as reported by the base
        /// InsertAll and UpdateAll; child row changes are not counted. Tasks already stored and
        /// equal by AreDifferent are not rewritten, but their child rows are still reconciled.
        /// </summary>
        private int SaveAllChildData(IEnumerable<TaskCode> taskCodeList)
        {
            var addedOrUpdatedRecordCount = 0;

            var restrictedGroupIdsByTaskIdTable = new Dictionary<int, List<int>>();
            var restrictedEmployeeIdsByTaskIdTable = new Dictionary<int, List<int>>();

            if (!taskCodeList.IsNullOrEmpty())
            {
                // The stored tasks keyed by TaskId decide what happens to each incoming task:
                // absent means insert, present and different means update, present and equal means
                // skip.
                var existingTaskCodeTable = GetBase().ToNullSafeDictionary(a => a.TaskId);

                var newTaskCodeList = new List<TaskCode>();
                var taskCodeListToBeUpdated = new List<TaskCode>();

                foreach (var taskCodeFromServer in taskCodeList)
                {
                    var taskCodeId = taskCodeFromServer.TaskId;

                    if (!existingTaskCodeTable.TryGetValue(taskCodeId, out var taskCodeFromLocalStorage))
                    {
                        newTaskCodeList.Add(taskCodeFromServer);
                    }
                    else if (taskCodeFromServer.AreDifferent(taskCodeFromLocalStorage))
                    {
                        taskCodeListToBeUpdated.Add(taskCodeFromServer);
                    }
                }

                if (!newTaskCodeList.IsNullOrEmpty())
                {
                    addedOrUpdatedRecordCount += base.InsertAll(newTaskCodeList);
                }

                if (!taskCodeListToBeUpdated.IsNullOrEmpty())
                {
                    addedOrUpdatedRecordCount += base.UpdateAll(taskCodeListToBeUpdated);
                }

                // Every incoming task gets an entry, with an empty list when its ids are null or
                // empty, so a task sent without restrictions has all its stored restriction rows
                // removed below. Each TaskId must appear once in the input, since Dictionary.Add
                // throws on a repeated key.
                foreach (var taskCode in taskCodeList)
                {
                    var taskId = taskCode.TaskId;
                    restrictedGroupIdsByTaskIdTable.Add(taskId, !taskCode.RestrictedGroupIds.IsNullOrEmpty() ? taskCode.RestrictedGroupIds : new List<int>());
                    restrictedEmployeeIdsByTaskIdTable.Add(taskId, !taskCode.RestrictedEmployeeIds.IsNullOrEmpty() ? taskCode.RestrictedEmployeeIds : new List<int>());
                }
            }

            if (!restrictedGroupIdsByTaskIdTable.IsNullOrEmpty())
            {
                // Stored group rows grouped by TaskId; whole rows are kept so that they can be
                // handed to DeleteAll.
                var taskRestrictionGroupTable = _taskRestrictionGroupDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.TaskId);

                var newRestrictionTaskGroupList = new List<TaskRestrictionGroup>();
                var restrictionTaskGroupToBeDeletedList = new List<TaskRestrictionGroup>();

                foreach (var kvp in restrictedGroupIdsByTaskIdTable)
                {
                    var taskId = kvp.Key;
                    var restrictedGroupIds = kvp.Value;

                    // No stored rows for this task: every incoming id becomes a new row and there
                    // is nothing to delete.
                    if (!taskRestrictionGroupTable.TryGetValue(taskId, out var existingRestrictedGroupList))
                    {
                        foreach (var groupId in restrictedGroupIds)
                        {
                            newRestrictionTaskGroupList.Add(
                                new TaskRestrictionGroup
                                {
                                    TaskId = taskId,
                                    GroupId = groupId
                                });
                        }
                        continue;
                    }

                    // Two-way diff per task. Example: stored groups {1, 2} and incoming {2, 3}
                    // delete the row for 1, insert a row for 3 and leave 2 untouched.
                    var restrictionTaskGroupHashTable = restrictedGroupIds.ToHashSet();
                    foreach (var restrictedGroup in existingRestrictedGroupList)
                    {
                        if (!restrictionTaskGroupHashTable.Contains(restrictedGroup.GroupId))
                        {
                            restrictionTaskGroupToBeDeletedList.Add(restrictedGroup);
                        }
                    }

                    var existingRestrictionTaskGroupHashTable = existingRestrictedGroupList.Select(a => a.GroupId).ToHashSet();
                    foreach (var groupId in restrictedGroupIds)
                    {
                        if (!existingRestrictionTaskGroupHashTable.Contains(groupId))
                        {
                            newRestrictionTaskGroupList.Add(
                                new TaskRestrictionGroup
                                {
                                    TaskId = taskId,
                                    GroupId = groupId
                                });
                        }
                    }
                }

                // The insert and delete lists never share a (TaskId, GroupId) pair, because
                // inserts hold only ids absent from storage and deletes only stored ids absent
                // from the input.
                if (!newRestrictionTaskGroupList.IsNullOrEmpty())
                {
                    _taskRestrictionGroupDataAccess.InsertAll(newRestrictionTaskGroupList);
                }

                if (!restrictionTaskGroupToBeDeletedList.IsNullOrEmpty())
                {
                    _taskRestrictionGroupDataAccess.DeleteAll(restrictionTaskGroupToBeDeletedList);
                }
            }

            // Same reconciliation as for groups, applied to employee ids against the employee
            // restriction table.
            if (!restrictedEmployeeIdsByTaskIdTable.IsNullOrEmpty())
            {
                var taskRestrictionEmployeeTable = _taskRestrictionEmployeeDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.TaskId);

                var newRestrictionTaskEmployeeList = new List<TaskRestrictionEmployee>();
                var restrictionTaskEmployeeToBeDeletedList = new List<TaskRestrictionEmployee>();

                foreach (var kvp in restrictedEmployeeIdsByTaskIdTable)
                {
                    var taskId = kvp.Key;
                    var restrictedEmployeeIds = kvp.Value;

                    if (!taskRestrictionEmployeeTable.TryGetValue(taskId, out var existingRestrictedEmployeeList))
                    {
                        foreach (var employeeId in restrictedEmployeeIds)
                        {
                            newRestrictionTaskEmployeeList.Add(
                                new TaskRestrictionEmployee
                                {
                                    TaskId = taskId,
                                    EmployeeId = employeeId
                                });
                        }
                        continue;
                    }

                    // Example: stored employees {7} and incoming {} delete the row for 7 and
                    // insert nothing.
                    var restrictionTaskEmployeeHashTable = restrictedEmployeeIds.ToHashSet();
                    foreach (var restrictedEmployee in existingRestrictedEmployeeList)
                    {
                        if (!restrictionTaskEmployeeHashTable.Contains(restrictedEmployee.EmployeeId))
                        {
                            restrictionTaskEmployeeToBeDeletedList.Add(restrictedEmployee);
                        }
                    }

                    var existingRestrictionTaskEmployeeHashTable = existingRestrictedEmployeeList.Select(a => a.EmployeeId).ToHashSet();
                    foreach (var employeeId in restrictedEmployeeIds)
                    {
                        if (!existingRestrictionTaskEmployeeHashTable.Contains(employeeId))
                        {
                            newRestrictionTaskEmployeeList.Add(
                                new TaskRestrictionEmployee
                                {
                                    TaskId = taskId,
                                    EmployeeId = employeeId
                                });
                        }
                    }
                }

                if (!newRestrictionTaskEmployeeList.IsNullOrEmpty())
                {
                    _taskRestrictionEmployeeDataAccess.InsertAll(newRestrictionTaskEmployeeList);
                }

                if (!restrictionTaskEmployeeToBeDeletedList.IsNullOrEmpty())
                {
                    _taskRestrictionEmployeeDataAccess.DeleteAll(restrictionTaskEmployeeToBeDeletedList);
                }
            }

            return addedOrUpdatedRecordCount;
        }

        /// <summary>
        /// Deletes by TaskId against the stored rows rather than the passed objects, so only the
        /// ids of the input matter. Returns the number of TaskCode rows removed, not counting child
        /// rows.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<TaskCode> taskCodeList)
        {
            var deletedRecordCount = 0;
            if (!taskCodeList.IsNullOrEmpty())
            {
                // Repeated tasks collapse to a single id here.
                var taskCodeIdHashSet = taskCodeList.Select(a => a.TaskId).ToHashSet();
                if (!taskCodeIdHashSet.IsNullOrEmpty())
                {
                    // Chooses how to find matching rows: below the limit, the Contains predicate
                    // is handed to GetBase; at or above it, the whole table is loaded and filtered
                    // in memory. Example: with a limit of 500, 499 distinct ids use the predicate
                    // and 500 load everything. The limit is taken from the group accessor and
                    // reused for all three tables.
                    var withinClauseLimit = taskCodeIdHashSet.Count < _taskRestrictionGroupDataAccess.InClauseLimit();

                    var taskRestrictionGroupReferenceList = withinClauseLimit
                        ? _taskRestrictionGroupDataAccess.GetBase(_ => taskCodeIdHashSet.Contains(_.TaskId)).ToNullSafeList()
                        : _taskRestrictionGroupDataAccess.GetBase().EmptyIfNull().Where(a => taskCodeIdHashSet.Contains(a.TaskId))
                            .ToList();
                    // Child rows are deleted first, so no restriction row is left behind for a
                    // task that no longer exists.
                    if (!taskRestrictionGroupReferenceList.IsNullOrEmpty())
                    {
                        _taskRestrictionGroupDataAccess.DeleteAll(taskRestrictionGroupReferenceList);
                    }

                    var taskRestrictionEmployeeReferenceList = withinClauseLimit
                        ? _taskRestrictionEmployeeDataAccess.GetBase(_ => taskCodeIdHashSet.Contains(_.TaskId)).ToNullSafeList()
                        : _taskRestrictionEmployeeDataAccess.GetBase().EmptyIfNull().Where(a => taskCodeIdHashSet.Contains(a.TaskId))
                            .ToList();
                    if (!taskRestrictionEmployeeReferenceList.IsNullOrEmpty())
                    {
                        _taskRestrictionEmployeeDataAccess.DeleteAll(taskRestrictionEmployeeReferenceList);
                    }

                    // Only task rows actually found in storage are deleted, so ids with no stored
                    // row add nothing to the count.
                    var taskCodeReferenceList =
                        withinClauseLimit
                            ? GetBase(_ => taskCodeIdHashSet.Contains(_.TaskId)).ToNullSafeList()
                            : GetBase().EmptyIfNull().Where(a => taskCodeIdHashSet.Contains(a.TaskId)).ToList();
                    if (!taskCodeReferenceList.IsNullOrEmpty())
                    {
                        deletedRecordCount += base.DeleteAll(taskCodeReferenceList);
                    }
                }
            }
            return deletedRecordCount;
        }
    }
}
