/*
 * Specializes the shared adapter base for task codes: row taps go to the given subject, and the
 * base is told it is serving the task picker.
 */
using System.Reactive.Subjects;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Features.TimeTracking;

namespace VelraNia.Support.Droid.Features.TaskPicker
{
    internal class TaskPickerRecyclerAdapter : JobTaskAdapterBase<TaskCode>
    {
        public TaskPickerRecyclerAdapter(Subject<TaskCode> taskTappedSub, ReportingService reporting) : base(taskTappedSub, reporting, PickerAdapterType.TaskPicker)
        {
        }
    }
}
