namespace VelraNia.Mobile.Services.Versioning
{
    public enum VersionCompareResult
    {
        NoActionNeeded,
        NewVersionNeedsAcknowledged,
        VersionNotSupported,
        Unknown
    }
}
