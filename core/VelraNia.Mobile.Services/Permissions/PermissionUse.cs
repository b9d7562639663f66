/*
 * Location aliases Locations (both 0), so either name selects the same use case.
 */
namespace VelraNia.Mobile.Services.Permissions
{
    public enum PermissionUse
    {
        Locations,
        Location = Locations,
        Camera,
        Storage
    }
}
