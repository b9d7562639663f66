/*
 * There are four distinct values, 0 to 3, and the rest are aliases. So Recommended equals
 * UpdateAvailable and NewVersionNeedsAcknowledged, and Required equals VersionNotSupported.
 */
namespace VelraNia.Mobile.Services.Versioning
{
    public enum VersionCompareResult
    {
        NoActionNeeded,
        NewVersionNeedsAcknowledged,
        VersionNotSupported,
        Unknown,
        UpdateNotNeeded = NoActionNeeded,
        UpdateAvailable = NewVersionNeedsAcknowledged,
        UpdateRequired = VersionNotSupported,
        Error = Unknown,
        Recommended = UpdateAvailable,
        Required = UpdateRequired
    }
}
