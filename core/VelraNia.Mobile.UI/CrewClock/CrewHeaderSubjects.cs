using System.Collections.Generic;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// Subjects for setting Header info in header viewholder
    /// uses behavior subject for value change notifications
    /// if value changes, it is directly emitted to subscribers of
    /// this observable
    /// </summary>
    public class CrewHeaderSubjects
    {
        private string _title;
        private bool _isSelected;

        /// <summary>
        /// Index used to identify which index is
        /// selected in crewclock index page
        /// </summary>
        public int SectionIndex { get; set; }

        /// <summary>
        /// Observables for setting header name
        /// </summary>
        public BehaviorSubject<string> HeaderNameSub { get; set; }

        /// <summary>
        /// Observable for whether this section is selected or not
        /// </summary>
        public BehaviorSubject<bool> IsSelectedSub { get; set; }

        public int CrewHistoryId { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                // The field is stored before OnNext, so a subscriber reading Title during the
                // notification sees the new value. HeaderNameSub must be assigned before Title is
                // set.
                _title = value;
                HeaderNameSub.OnNext(value);
            }
        }

        /// <summary>
        /// Emp ids for this section
        /// </summary>
        public List<int> EmpIds { get; set; }

        /// <summary>
        /// Value to indicate whether this section is selected or not
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Every assignment emits, even when the value is unchanged, so subscribers can
                // receive repeats.
                _isSelected = value;
                IsSelectedSub.OnNext(value);
            }
        }
    }
}
