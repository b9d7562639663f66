/*
 * Task-picker parameters: the base loader plus a callback for the chosen task. The picker type is
 * fixed to Task, so a refresh syncs tasks before groups.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Filesystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.TaskPicker
{
    public class TaskPickerParams<T> : JobTaskParamsBase<T>
    {
        public Action<TaskCode> TaskSelected { get; }

        public TaskPickerParams(Func<Task<IEnumerable<T>>> getTasks, Action<TaskCode> taskSelected) : base(getTasks, JobTaskPickerType.Task)
        {
            TaskSelected = taskSelected;
        }
    }
}
