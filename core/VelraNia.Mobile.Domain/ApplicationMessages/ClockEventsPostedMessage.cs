/*
 * Message that carries one flag, taken from the constructor's didFinish argument and exposed as
 * AllClockEventsPosted.
 */
namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class ClockEventsPostedMessage : ApplicationMessage
    {
        public bool AllClockEventsPosted { get; }

        public ClockEventsPostedMessage(object sender, bool didFinish) : base(sender)
        {
            AllClockEventsPosted = didFinish;
        }
    }
}
