/*
 * Pairs a ClockEventContext with a ContextEventType; the context is fixed, while the type can be
 * reassigned.
 */
namespace VelraNia.Mobile.TimeTracking
{
    public class ContextEventPackage
    {
        public ClockEventContext Context { get; }
        public ContextEventType EventType { get; set; }

        public ContextEventPackage(ClockEventContext context, ContextEventType eventType)
        {
            Context = context;
            EventType = eventType;
        }
    }
}
