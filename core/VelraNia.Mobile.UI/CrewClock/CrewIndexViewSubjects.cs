using System.Reactive.Subjects;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// View Subjects for CrewClock Index Page
    /// </summary>
    public class CrewIndexViewSubjects
    {
        /// <summary>
        /// Sent when a clock action button is tapped
        /// </summary>
        public readonly Subject<object> ClockActionTappedSub;

        /// <summary>
        /// Sent when search criteria is entered on employee search dialog
        /// </summary>
        public readonly Subject<string> EmployeeSearchTextSub;

        /// <summary>
        /// Sent when a employee is selected or unselected in the employee search dialog
        /// </summary>
        public readonly Subject<int> EmployeeTapSub;

        /// <summary>
        /// Sent when a section checkbox is tapped
        /// </summary>
        public readonly Subject<int> SectionTapSub;

        /// <summary>
        /// Sent when job is selected from job task search dialog
        /// </summary>
        public readonly Subject<Job> JobSelectedSub;

        /// <summary>
        /// Sent when task is selected from job task search dialog
        /// </summary>
        public readonly Subject<TaskCode> TaskSelectedSub;

        /// <summary>
        /// Sent when job/task selection is complete
        /// </summary>
        public readonly Subject<object> JobTaskSlctnDoneSub;
        public readonly Subject<object> SyncBtnTap;
        /// <summary>
        /// The only BehaviorSubject here. It starts at false and hands its latest value to each new
        /// subscriber, whereas the plain Subjects drop events sent before subscription.
        /// </summary>
        public readonly BehaviorSubject<bool> IsSubscrbdToAllObs;

        /// <summary>
        /// All subjects are created once per instance and live in readonly fields, so subscribers
        /// always share the same streams.
        /// </summary>
        public CrewIndexViewSubjects()
        {
            ClockActionTappedSub = new Subject<object>();
            EmployeeSearchTextSub = new Subject<string>();
            EmployeeTapSub = new Subject<int>();
            SectionTapSub = new Subject<int>();
            JobSelectedSub = new Subject<Job>();
            TaskSelectedSub = new Subject<TaskCode>();
            JobTaskSlctnDoneSub = new Subject<object>();
            SyncBtnTap = new Subject<object>();
            IsSubscrbdToAllObs = new BehaviorSubject<bool>(false);
        }
    }
}
