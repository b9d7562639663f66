using VelraNia.Mobile.Domain.Reminders;

namespace VelraNia.Mobile.Core.Reminders
{
    /// <summary>
    /// The states of an employee that the default behavior reminders trigger on.
    /// </summary>
    public enum EmployeeState
    {
        /// <summary>
        /// Values mirror BehaviorState, so an int cast matches stored behavior triggers.
        /// </summary>
        Working = BehaviorState.ClockedIn,
        OnBreak = BehaviorState.OnBreak
    }
}
