/*
 * Keeps one crew member's display state in BehaviorSubjects. Each setter stores the value and then
 * pushes it to its subject, so the subjects must be assigned before any setter runs. Setting
 * EmployeeState also drives a repeating timer that pushes the running duration while the member is
 * clocked in or on break. It pushes an empty string once the member is clocked out. IsClockedIn,
 * IsOnBreak and BreaksDuration are plain properties that emit nothing.
 */
using VelraNia.Mobile.TimeTracking.States;
using System;
using System.Reactive.Subjects;
using System.Threading;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.UI.CrewClock
{
    public class CrewMemberSubjects
    {
        public int EmpID;

        public BehaviorSubject<EmployeeState> EmployeeStateSub { get; set; }
        public BehaviorSubject<string> EmployeeNameSub { get; set; }
        public BehaviorSubject<bool> IsSelectedSub { get; set; }
        public BehaviorSubject<string> JobSub { get; set; }
        public BehaviorSubject<string> StartTimeDisplaySub { get; set; }

        public bool IsClockedIn { get; set; }
        public bool IsOnBreak { get; set; }

        private EmployeeState _employeeState;
        /// <summary>
        /// The interval is in milliseconds, so 60000 refreshes the duration text once a minute.
        /// </summary>
        private const int TimerInterval = 60000;

        private string _empName;
        public TimeSpan BreaksDuration { get; set; } = TimeSpan.Zero;

        private bool _isSelected;
        private string _jobAndTask;
        /// <summary>
        /// Only one timer is kept at a time. Each new clocked-in or on-break state disposes the
        /// previous timer before creating its replacement.
        /// </summary>
        private Timer _timer;

        public EmployeeState EmployeeState
        {
            get => _employeeState;
            set
            {
                _employeeState = value;
                EmployeeStateSub.OnNext(value);
                // The new state is emitted before the timer restarts. Duration updates then come
                // from the timer callback on a thread-pool thread, not on the setter's thread.
                StartTimer(value);
            }
        }

        private void StartTimer(EmployeeState employeeState)
        {
            switch (employeeState)
            {
                // The pattern variable captures this state instance, and GetRunningDuration is
                // re-read on every tick. A due time of 0 fires once immediately, then every 60 s.
                case ClockedInState state:
                    _timer?.Dispose();
                    _timer = new Timer(stateInfo =>
                        {
                            var elapsed = state.GetRunningDuration();
                            StartTimeDisplaySub.OnNext(elapsed.GetHourMinuteString());
                        },
                        null,
                        0,
                        TimerInterval);
                    break;

                case OnBreakState state:
                    _timer?.Dispose();
                    _timer = new Timer(stateInfo =>
                        {
                            var elapsed = state.GetRunningDuration();
                            StartTimeDisplaySub.OnNext(elapsed.GetHourMinuteString());
                        },
                        null,
                        0,
                        TimerInterval);
                    break;

                // The clocked-out case disposes the timer and blanks the display. A state matching
                // none of the three cases leaves any running timer untouched.
                case ClockedOutState _:
                    _timer?.Dispose();
                    StartTimeDisplaySub.OnNext(string.Empty);
                    break;
            }
        }

        public string EmpName
        {
            get => _empName;
            set
            {
                _empName = value;
                EmployeeNameSub.OnNext(value);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                IsSelectedSub.OnNext(value);
            }
        }

        public string JobAndTask
        {
            get => _jobAndTask;
            set
            {
                _jobAndTask = value;
                JobSub.OnNext(value);
            }
        }
    }
}
