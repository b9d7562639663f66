/*
 * Job list adapter that sets the picker type to Job and passes the tap subject and reporting
 * service to PickerAdapterBase, where all row behaviour lives.
 */
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.JobPicker
{
    internal class JobPickerRecyclerAdapter : PickerAdapterBase<JobPickerItem>
    {
        public JobPickerRecyclerAdapter(Subject<JobPickerItem> jobTappedSub, IReportingService reporting) :
            base(jobTappedSub, reporting, UI.Pickers.PickerType.Job)
        {
        }
    }
}
