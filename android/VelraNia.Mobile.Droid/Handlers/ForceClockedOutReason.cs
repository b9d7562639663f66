using VelraNia.Mobile.Domain.ApplicationMessages;

namespace VelraNia.Mobile.Droid.Handlers
{
    /// <summary>
    ///     The reasons a forced clock-out message carries, as the Android handlers compare them.
    /// </summary>
    public static class ForceClockedOutReason
    {
        /// <summary>
        /// Bound to the message's own constant, so comparisons stay equal if that value changes.
        /// </summary>
        public const byte LocationProviderDisabled = ForceClockedOutMessage.ReasonLocationServicesDisabled;
    }
}
