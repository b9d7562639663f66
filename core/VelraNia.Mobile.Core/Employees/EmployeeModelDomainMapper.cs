/*
 * Converts employees between the stored entity and the app model, handing the nested permission
 * object to an injected permission mapper.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Employees
{
    public class EmployeeModelDomainMapper : IDomainMapper<Employee, EmployeeModel>
    {
        readonly IDomainMapper<EmployeePermission, EmployeePermissionModel> _employeePermissionDomainMapper;
        public EmployeeModelDomainMapper(IDomainMapper<EmployeePermission, EmployeePermissionModel> employeePermissionDomainMapper)
        {
            _employeePermissionDomainMapper = employeePermissionDomainMapper;
        }

        /// <summary>
        /// Both methods are explicit interface implementations, so they can be called only through
        /// an IDomainMapper&lt;Employee, EmployeeModel&gt; reference. A null input returns null.
        /// </summary>
        Employee IDomainMapper<Employee, EmployeeModel>.MapToEntity(EmployeeModel model)
        {
            if (model == null)
            {
                return null;
            }

            // Every model field is copied. DateTimeFormat is stored as its integer value, and the
            // tagged and followed options become EmailNotificationTagged and
            // EmailNotificationFollowed.
            return new Employee
            {
                EmployeeId = model.EmployeeId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Email = model.Email,
                Password = model.Password,
                KioskPin = model.KioskPin,
                Role = model.Role,
                Color = model.Color,
                CompanyId = model.CompanyId,
                CompanyName = model.CompanyName,
                IsActive = model.IsActive,
                Permissions = _employeePermissionDomainMapper.MapToEntity(model.Permissions),
                DateTimeFormatInt = (int)model.DateTimeFormat,
                EmailNotificationTagged = model.TaggedOption,
                EmailNotificationFollowed = model.FollowedOption,
                DateDeleted = model.DateDeleted
            };
        }

        EmployeeModel IDomainMapper<Employee, EmployeeModel>.MapToModel(Employee entity)
        {
            if (entity == null)
            {
                return null;
            }

            // Only the id, the company id and the two notification options are copied back. Name,
            // email, role, permissions and the other fields keep their defaults on the returned
            // model.
            return new EmployeeModel
            {
                EmployeeId = entity.EmployeeId,
                CompanyId = entity.CompanyId,
                FollowedOption = entity.EmailNotificationFollowed,
                TaggedOption = entity.EmailNotificationTagged
            };
        }
    }
}
