/*
 * Specializes the shared job and task adapter base for jobs, forwarding the tap subject and
 * reporting service and marking the adapter as the job picker variant.
 */
using System.Reactive.Subjects;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Features.TimeTracking;

namespace VelraNia.Support.Droid.Features.JobPicker
{
    internal class JobPickerRecyclerAdapter : JobTaskAdapterBase<Job>
    {
        public JobPickerRecyclerAdapter(Subject<Job> jobTappedSub, ReportingService reporting) : base(jobTappedSub, reporting, PickerAdapterType.JobPicker)
        {
        }
    }
}
