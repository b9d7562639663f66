/*
 * Immutable message that pairs a ClockEventLocation with a GpsTrakLocation. The constructor stores
 * both as given, together with the sender.
 */
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class GpsTrakLocationBoundMessage : ApplicationMessage
    {
        public ClockEventLocation ClockEventLocation { get; }

        public GpsTrakLocation GpsTrakLocation { get; }

        public GpsTrakLocationBoundMessage(object sender, ClockEventLocation clockEventLocation, GpsTrakLocation gpsTrakLocation) : base(sender)
        {
            this.ClockEventLocation = clockEventLocation;
            this.GpsTrakLocation = gpsTrakLocation;
        }
    }
}
