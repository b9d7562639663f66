/*
 * Converts groups between the Group entity and GroupModel in both directions. The date fields are
 * renamed (DateCreated to CreationDate, and so on), and the other fields are copied by name. A
 * null input returns null.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Groups
{
    public class GroupDomainMapper : IDomainMapper<Group, GroupModel>
    {
        public Group MapToEntity(GroupModel model)
        {
            if (model == null)
                return null;

            // ToList builds a separate list, so the entity does not share the model's collection.
            // A null list becomes empty, which GroupDataAccess treats as removing all memberships
            // on save.
            var employeeIds = model.EmployeeIds == null ? new List<int>() : model.EmployeeIds.ToList();

            Group group = new Group
            {
                CreationDate = model.DateCreated,
                UpdatedDate = model.DateUpdated,
                DeletedDate = model.DateDeleted,
                GroupId = model.GroupId,
                GroupType = model.GroupType,
                Name = model.Name,
                EmployeeIds = employeeIds
            };

            return group;
        }

        public GroupModel MapToModel(Group entity)
        {
            if (entity == null)
                return null;

            // The same copy is made on the way out, so the model never shares the entity's list
            // and never carries null.
            var employeeIds = entity.EmployeeIds == null ? new List<int>() : entity.EmployeeIds.ToList();

            GroupModel group = new GroupModel
            {
                DateCreated = entity.CreationDate,
                DateUpdated = entity.UpdatedDate,
                DateDeleted = entity.DeletedDate,
                GroupId = entity.GroupId,
                GroupType = entity.GroupType,
                Name = entity.Name,
                EmployeeIds = employeeIds
            };

            return group;
        }
    }
}
