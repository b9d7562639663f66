/*
 * Three-state location permission result. Granted is 0, so default(LocationPermissionStatus) reads
 * as Granted.
 */
namespace VelraNia.Mobile.UI.ViewModels
{
    public enum LocationPermissionStatus
    {
        Granted,
        NotGranted,
        NotAvailable
    }
}
