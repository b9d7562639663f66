using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// Observables for section header
    /// </summary>
    public class CrewHeaderObservable
    {
        /// <summary>
        /// Observable for whether this section is selected or not.
        /// Pass observable rather valus as any change in valus isn't
        /// required to perform any action. Just need a notification to show checkbox 
        /// when tapped.
        /// </summary>
        public IObservable<bool> IsSelectedObs { get; set; }

        /// <summary>
        /// Observable for section header title
        /// </summary>
        public IObservable<string> HeaderTextObs { get; set; }

        /// <summary>
        /// Index used to identify which index is
        /// selected in crewclock index page
        /// </summary>
        public int SectionIndex { get; set; }

        /// <summary>
        /// Emp ids for this section
        /// </summary>
        public List<int> EmpIds { get; set; }
        /// <summary>
        /// The observables here are read-only: holders can watch the header but cannot push values
        /// into it, unlike CrewHeaderSubjects.
        /// </summary>
        public int CrewHistoryId { get; set; }
    }
}
