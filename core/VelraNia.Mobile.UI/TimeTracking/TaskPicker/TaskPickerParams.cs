/*
 * Holds the task picker settings and adds nothing to the shared base.
 */
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.TaskPicker
{
    public class TaskPickerParams : PickerParamsBase<TaskPickerItem>
    {
        /// <summary>
        /// Forwards the loader, selection, search and refresh callbacks, with the TaskPicker type
        /// and no initial search text by default.
        /// </summary>
        public TaskPickerParams(Func<Task<IEnumerable<TaskPickerItem>>> getTasks,
            Action<TaskPickerItem> taskSelected,
            Action<string> searchTextChanged,
            Func<Task<bool>> dataRefreshed,
            string initialSearchText = null,
            PickerType pickerType = PickerType.TaskPicker)
            : base(getTasks, taskSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        { }
    }
}
