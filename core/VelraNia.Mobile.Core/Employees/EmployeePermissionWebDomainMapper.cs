/*
 * Converts an employee permission model into the domain permission entity by copying each
 * permission flag, ID list and kiosk setting one to one. Only this direction works, because the
 * model-producing method throws. A null model yields null rather than an exception, so a parent
 * mapper can pass an absent permission set straight through.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Employees {
    public class EmployeePermissionWebDomainMapper : IDomainMapper<EmployeePermission, EmployeePermissionModel> {
        EmployeePermission IDomainMapper<EmployeePermission, EmployeePermissionModel>.MapToEntity(EmployeePermissionModel model) {
            if (model == null) {
                return null;
            }
            // Properties are copied by name, with no validation or defaulting. The restriction
            // type is converted through its integer value, so the model and domain enums must use
            // the same numbering, because their member names are never compared.
            return new EmployeePermission {
                EditOwnTime = model.EditOwnTime,
                EditOwnTimeNotes = model.EditOwnTimeNotes,
                EmployeeId =  model.EmployeeId,
                LocationInBackground = model.LocationInBackground,
                LocationServicesRequired = model.LocationServicesRequired,
                MobileCrewManage = model.MobileCrewManage,
                MobileJobAdd = model.MobileJobAdd,
                MobileTaskAdd = model.MobileTaskAdd,
                ViewWhosWorking = model.ViewWhosWorking,
                EditSchedules = model.EditSchedules,
                EditTimeSheets = model.EditTimeSheets,
                RestrictionTypeEmployee = (CSRestrictionType) (int) model.RestrictionTypeEmployee,
                ViewSchedules = model.ViewSchedules,
                ViewTimeSheets = model.ViewTimeSheets,
                RestrictEmployeeIds = model.RestrictEmployeeIds,
                RestrictGroupIds = model.RestrictGroupIds,
                KioskEnabled = model.KioskEnabled,
                KioskRole = model.KioskRole,
                RequirePhotoCapture = model.RequirePhotoCapture,
                UsesTimeOff = model.UsesTimeOff,
                EditJobs = model.EditJobs,
                EditCustomers = model.EditCustomers,
                ViewQuotes = model.ViewQuotes,
                EditQuotes = model.EditQuotes,
                ViewInvoices = model.ViewInvoices,
                EditInvoices = model.EditInvoices
            };
        }

        /// <summary>
        /// Calling this always throws NotSupportedException, because no code here builds a model
        /// from an entity.
        /// </summary>
        EmployeePermissionModel IDomainMapper<EmployeePermission, EmployeePermissionModel>.MapToModel(EmployeePermission entity) {
            throw new System.NotSupportedException();
        }
    }
}
