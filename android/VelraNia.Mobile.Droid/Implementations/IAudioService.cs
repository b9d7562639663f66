namespace VelraNia.Mobile.Droid.Implementations
{
    /// <summary>
    /// Declares no members, so implementing it requires nothing.
    /// </summary>
    public interface IAudioService
    {
    }
}
