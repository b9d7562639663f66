namespace VelraNia.Mobile.Services.Permissions
{
    public enum PermissionUse
    {
        Locations,
        Camera,
        Storage
    }
}
