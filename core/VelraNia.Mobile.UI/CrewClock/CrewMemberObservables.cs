using VelraNia.Mobile.TimeTracking.States;
using System;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// Observables for an employee
    /// Employee observable should be kept independant of crew history or task codes for reusablity sake
    /// </summary>
    public class CrewMemberObservables
    {
        /// <summary>
        /// EmpId
        /// </summary>
        public int EmpID;

        /// <summary>
        /// Observlable for Employee state
        /// </summary>
        public IObservable<EmployeeState> EmployeeStateObs { get; set; }

        /// <summary>
        /// Observlable for start time
        /// </summary>
        public IObservable<string> StartTimeDisplayObs { get; set; }

        /// <summary>
        /// Observlable for Employee name
        /// </summary>
        public IObservable<string> CrewNameObs { get; set; }

        /// <summary>
        /// Observlable for job name
        /// </summary>
        public IObservable<string> JobNameObs { get; set; }

        /// <summary>
        /// Observlable for isselected
        /// </summary>
        public IObservable<bool> IsSelectedObs { get; set; }
    }
}
