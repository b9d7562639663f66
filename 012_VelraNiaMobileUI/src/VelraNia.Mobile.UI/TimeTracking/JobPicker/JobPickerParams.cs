using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.JobPicker
{
    public class JobPickerParams : PickerParamsBase<JobPickerItem>
    {
        public bool ShowEmbeddedSearchBar { get; }

        public JobPickerParams(Func<Task<IEnumerable<JobPickerItem>>> getData,
            Action<JobPickerItem> itemSelected,
            Action<string> searchTextChanged,
            Func<Task<bool>> dataRefreshed,
            bool showEmbeddedSearchBar = true,
            string initialSearchText = null,
            PickerType pickerType = PickerType.JobPicker)
            : base(getData, itemSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        {
            ShowEmbeddedSearchBar = showEmbeddedSearchBar;
        }
    }
}
