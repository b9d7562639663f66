/*
 * Row models for the job and task pickers, each exposing its section, item type, visibility,
 * section heading and search match through ISearchable. A job row is either a real job or a button
 * row that has no job. Button rows match every search term, so they stay visible while the list is
 * filtered. Section headings map the section type to a localized title, with an empty title for
 * any other section.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.TimeTracking.Models
{
    public class JobPickerItem : ISearchable<JobPickerItem>
    {
        private readonly PickerType _pickerType;

        public Job Job { get; }
        public PickerSectionType SectionType { get; }
        /// <summary>
        /// Defaults to Job; the button-row constructor overrides it.
        /// </summary>
        public PickerDataItemType ItemType { get; } = PickerDataItemType.Job;
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// For a button row, Job stays null and the picker type is fixed to JobSearch.
        /// </summary>
        public JobPickerItem(PickerSectionType sectionType)
        {
            ItemType = PickerDataItemType.Button;
            SectionType = sectionType;
            _pickerType = PickerType.JobSearch;
        }

        public JobPickerItem(Job job, PickerSectionType sectionType, PickerType pickerType)
        {
            Job = job;
            SectionType = sectionType;
            _pickerType = pickerType;
        }

        PickerSectionType ISearchable<JobPickerItem>.SectionType { get => SectionType; }
        public PickerType PickerType { get => _pickerType; }
        /// <summary>
        /// Only Nearby, RecentlyUsed and All have headings; any other section type gets an empty
        /// string.
        /// </summary>
        string ISearchable<JobPickerItem>.SectionTitle
        {
            get
            {
                switch (SectionType)
                {
                    case PickerSectionType.Nearby:
                        return LocalizedStrings.NearbyJobs;
                    case PickerSectionType.RecentlyUsed:
                        return LocalizedStrings.RecentlyUsed;
                    case PickerSectionType.All:
                        return LocalizedStrings.AllJobs;

                    default:
                        return string.Empty;
                }
            }
        }

        bool ISearchable<JobPickerItem>.IsMatch(string searchTerm)
        {
            // This check must come first: button rows have a null Job, and reading NameAndNumber
            // on it would throw.
            if (ItemType == PickerDataItemType.Button) return true;

            // Matching is a case-insensitive substring test, so "main" matches a name that
            // contains "MAIN".
            return Job.NameAndNumber.Contains(searchTerm, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A task row always reports the Task item type and the TaskPicker picker type, and it has no
    /// button variant.
    /// </summary>
    public class TaskPickerItem : ISearchable<TaskPickerItem>
    {
        public TaskCode Task { get; }
        public PickerSectionType SectionType { get; }
        public bool IsVisible { get; set; } = true;

        public TaskPickerItem(TaskCode task, PickerSectionType sectionType)
        {
            Task = task;
            SectionType = sectionType;
        }

        PickerSectionType ISearchable<TaskPickerItem>.SectionType { get => SectionType; }
        PickerType ISearchable<TaskPickerItem>.PickerType => PickerType.TaskPicker;
        string ISearchable<TaskPickerItem>.SectionTitle
        {
            get
            {
                switch (SectionType)
                {
                    // Tasks have no Nearby heading, so a Nearby task row falls through to the
                    // empty title.
                    case PickerSectionType.RecentlyUsed:
                        return LocalizedStrings.RecentlyUsed;
                    case PickerSectionType.All:
                        return LocalizedStrings.AllTasks;

                    default:
                        return string.Empty;
                }
            }
        }
        PickerDataItemType ISearchable<TaskPickerItem>.ItemType => PickerDataItemType.Task;

        bool ISearchable<TaskPickerItem>.IsMatch(string searchTerm)
        {
            // Uses the same case-insensitive substring test, applied to the task's name and code.
            return Task.NameAndCode.Contains(searchTerm, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
