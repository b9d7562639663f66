/*
 * Immutable message that carries two integers, a current version and a minimum supported version,
 * set once by the constructor along with the sender.
 */
namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class VersionUpdateMessage : ApplicationMessage
    {
        public int CurrentVersion { get; }

        public int MinimumSupportedVersion { get; }

        public VersionUpdateMessage(object sender, int currentVersion, int minimumSupportedVersion) : base(sender)
        {
            CurrentVersion = currentVersion;
            MinimumSupportedVersion = minimumSupportedVersion;
        }
    }
}
