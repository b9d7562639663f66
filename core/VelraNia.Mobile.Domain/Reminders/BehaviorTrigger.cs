/*
 * Reminder trigger tied to a behavior state code from 0 to 2, plus a delay in milliseconds held as
 * a long.
 */
namespace VelraNia.Mobile.Domain.Reminders
{
    public class BehaviorTrigger : ReminderTrigger
    {
        public const int BehaviorClockedIn = 0;
        public const int BehaviorClockedOut = 1;
        public const int BehaviorOnBreak = 2;

        public int BehaviorState { get; set; }

        public long DelayMilliseconds { get; set; }
    }
}
