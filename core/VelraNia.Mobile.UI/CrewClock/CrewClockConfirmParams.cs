/*
 * Carries the clock action, the selected employee ids, the crew history and an optional job and
 * task to the confirm page, all set once through the constructor.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// Encapsulates parameters sent to confirm page
    /// </summary>
    public class CrewClockConfirmParams
    {
        public Job SelectedJob { get; }
        public TaskCode SelectedTask { get; }
        public ClockAction ClockAction { get; }
        public CrewHistory CrewHistory { get; }
        public int[] SelectedEmployees { get; }

        /// <summary>
        /// Job and task default to null, so callers that skip them leave SelectedJob and
        /// SelectedTask null. The id array is stored by reference, so later edits to the caller's
        /// array show through SelectedEmployees.
        /// </summary>
        public CrewClockConfirmParams(ClockAction action, int[] selectedEmployees, CrewHistory crewHistory, Job job = null, TaskCode task = null)
        {
            SelectedJob = job;
            SelectedTask = task;
            CrewHistory = crewHistory;
            SelectedEmployees = selectedEmployees;
            ClockAction = action;
        }
    }
}
