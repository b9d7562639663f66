/*
 * Converts between the stored TaskCode entity and TaskModel field by field, in both directions,
 * and a null input gives a null result. The restriction type is the only field with an explicit
 * cast: an enum on the entity, a byte on the model.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Tasks
{
    public class TaskDomainMapper : IDomainMapper<TaskCode, TaskModel>
    {
        public TaskCode MapToEntity(TaskModel model)
        {
            if (model == null)
            {
                return null;
            }

            // The byte becomes a CSRestrictionType by numeric value. An enum cast does not check
            // that the value names a defined member, so unknown values pass through unchanged.
            return new TaskCode
            {
                Code = model.Code,
                Name = model.Name,
                TaskId = model.TaskId,
                RestrictionTypeEmployee = (CSRestrictionType)model.RestrictionTypeEmployee,
                RestrictedEmployeeIds = model.RestrictEmployeeIdsList,
                RestrictedGroupIds = model.RestrictGroupIds,
                IsActive = model.IsActive,
                DateDeleted = model.DateDeleted
            };
        }

        public TaskModel MapToModel(TaskCode entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new TaskModel
            {
                Code = entity.Code,
                Name = entity.Name,
                TaskId = entity.TaskId,
                RestrictionTypeEmployee = (byte)entity.RestrictionTypeEmployee,
                RestrictEmployeeIdsList = entity.RestrictedEmployeeIds,
                RestrictGroupIds = entity.RestrictedGroupIds,
                IsActive = entity.IsActive,
                DateDeleted = entity.DateDeleted,
            };
        }
    }
}
