/*
 * Builds a domain employee from its web model and hands the nested permissions to an injected
 * permission mapper. It also builds a reduced model back from an entity. Both directions return
 * null for null input instead of throwing. The reverse direction fills only the employee and
 * company IDs and the two email notification options, and leaves every other model field at its
 * default.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Employees {
    public class EmployeeWebModelDomainMapper : IDomainMapper<Employee, EmployeeModel> {
        /// <summary>
        /// Set by the constructor and used only in MapToEntity. A null Permissions value on the
        /// model is passed to it unchanged, so the result depends on how that mapper handles null.
        /// </summary>
        private readonly IDomainMapper<EmployeePermission, EmployeePermissionModel> _permMapper;

        public EmployeeWebModelDomainMapper(
            IDomainMapper<EmployeePermission, EmployeePermissionModel> permMapper
        ) {
            _permMapper = permMapper;
        }

        Employee IDomainMapper<Employee, EmployeeModel>.MapToEntity(EmployeeModel model) {
            if (model == null) {
                return null;
            }
            // DateTimeFormat is stored as its integer value. TaggedOption and FollowedOption go
            // into the matching email notification fields.
            return new Employee {
                Email = model.Email,
                EmployeeId = model.EmployeeId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Password = model.Password,
                DateTimeFormatInt = (int) model.DateTimeFormat,
                Color = model.Color,
                KioskPin = model.KioskPin,
                Role = model.Role,
                CompanyName = model.CompanyName,
                CompanyId = model.CompanyId,
                EmailNotificationTagged = model.TaggedOption,
                EmailNotificationFollowed = model.FollowedOption,
                IsActive = model.IsActive,
                DateDeleted = model.DateDeleted,
                Permissions = _permMapper.MapToEntity(model.Permissions)
            };
        }

        EmployeeModel IDomainMapper<Employee, EmployeeModel>.MapToModel(Employee entity) {
            if (entity == null) {
                return null;
            }
            return new EmployeeModel {
                EmployeeId = entity.EmployeeId,
                CompanyId = entity.CompanyId,
                FollowedOption = entity.EmailNotificationFollowed,
                TaggedOption = entity.EmailNotificationTagged,
            };
        }
    }
}
