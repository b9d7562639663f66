/*
 * Job-picker parameters: the base data loader plus a callback for the chosen job, with the picker
 * type fixed to Job so a refresh syncs jobs and groups.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Filesystem;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.JobPicker
{
    public class JobPickerParams<T> : JobTaskParamsBase<T>
    {
        public Action<Job> JobSelected { get; }

        public JobPickerParams(Func<Task<IEnumerable<T>>> getJobs, Action<Job> jobSelected) : base(getJobs, JobTaskPickerType.Job)
        {
            JobSelected = jobSelected;
        }
    }
}
