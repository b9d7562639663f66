/*
 * Answers, per PermissionUse value, whether the user holds that permission and which rationale
 * request goes with it.
 */
namespace VelraNia.Mobile.Services.Permissions
{
    public interface IPermissionLookup
    {
        bool HasUserPermissionForUseCase(PermissionUse useCase);
        PermissionRequest GetPermissionRationalForUseCase(PermissionUse useCase);
    }
}
