/*
 * Serves group queries and changes on top of the group data access. It applies sync packages by
 * mapping each GroupModel to a Group entity before writing, with a package's inserts, updates and
 * deletes applied in that order.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Groups
{
    public class GroupService : IGroupService
    {
        private readonly IDataAccess<Group> _groupDa;
        private readonly IDomainMapper<Group, GroupModel> _groupDomainMapper;

        public GroupService(IDataAccess<Group> groupDa, IDomainMapper<Group, GroupModel> groupDomainMapper)
        {
            _groupDa = groupDa;
            _groupDomainMapper = groupDomainMapper;
        }

        public IEnumerable<Group> GetGroups(IEnumerable<int> groupIdList)
        {
            if (groupIdList.IsNullOrEmpty())
                return Enumerable.Empty<Group>();

            var groupIdHashSet = groupIdList.ToHashSet();

            // A null or empty id list returns before any query. The hash set gives the predicate
            // constant-time membership checks.
            var groups = _groupDa.Get(_ => groupIdHashSet.Contains(_.GroupId));

            return groups;
        }

        public IEnumerable<Group> GetGroups()
        {
            var groups = _groupDa.Get();

            return groups;
        }

        public bool SaveGroup(Group group)
        {
            // When GroupDataAccess is behind this, the count covers group rows only. Saving a
            // group whose fields are unchanged but whose employees changed therefore returns
            // false.
            var rowSavedCount = _groupDa.InsertOrReplace(group);

            return rowSavedCount > 0;
        }

        public bool DeleteGroup(int groupId)
        {
            var groups = _groupDa.Get(_ => _.GroupId == groupId);
            // Returns false when no stored group has this id.
            var rowDeletedCount = _groupDa.DeleteAll(groups);

            return rowDeletedCount > 0;
        }

        public IEnumerable<int> GetEmployeeIdsFromGroups(IEnumerable<int> groupIdList)
        {
            if (groupIdList.IsNullOrEmpty())
                return Enumerable.Empty<int>();

            var groupIdHashSet = groupIdList.ToHashSet();

            // Loads all groups with their employee ids and filters them in memory; the query runs
            // when the caller enumerates the result. Distinct keeps each employee once, so groups
            // holding {7, 8} and {8, 9} yield 7, 8, 9.
            var employeeIds = GetGroups()
                .Where(a => groupIdHashSet.Contains(a.GroupId))
                .SelectMany(a => a.EmployeeIds)
                .Distinct();

            return employeeIds;
        }

        public void Syncronize(SyncPackage<GroupModel> package)
        {
            if (package == null)
                return;

            if (!package.Inserts.IsNullOrEmpty())
            {
                var inserts = package.Inserts.Select(a => _groupDomainMapper.MapToEntity(a));
                _groupDa.InsertAll(inserts);
            }

            if (!package.Updates.IsNullOrEmpty())
            {
                var updates = package.Updates.Select(a => _groupDomainMapper.MapToEntity(a));
                _groupDa.UpdateAll(updates);
            }

            if (!package.Deletes.IsNullOrEmpty())
            {
                // The deletes are materialised first; the delete path uses only each mapped
                // group's GroupId.
                var deletes = package.Deletes.Select(a => _groupDomainMapper.MapToEntity(a)).ToList();
                _groupDa.DeleteAll(deletes);
            }
        }
    }
}
