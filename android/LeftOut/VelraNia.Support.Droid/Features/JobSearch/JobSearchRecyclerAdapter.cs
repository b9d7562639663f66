/*
 * Specializes the shared job and task adapter base for jobs, passing through the tap subject and
 * reporting service and marking it as the job search variant.
 */
using System.Reactive.Subjects;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Features.TimeTracking;

namespace VelraNia.Support.Droid.Features.JobSearch
{
    internal class JobSearchRecyclerAdapter : JobTaskAdapterBase<Job>
    {
        public JobSearchRecyclerAdapter(Subject<Job> jobTappedSub, ReportingService reporting) : base(jobTappedSub, reporting, PickerAdapterType.JobSearch)
        {
        }
    }
}
