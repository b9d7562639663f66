/*
 * Holds the settings a job picker opens with: the item loader, the selection, search-text and
 * refresh callbacks, and whether the embedded search bar shows, all passed on to the shared picker
 * base. The second constructor takes a differently ordered argument set and maps it onto the
 * first.
 */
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

        /// <summary>
        /// The embedded search bar defaults to shown and the picker type defaults to JobPicker.
        /// </summary>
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

        // The job picker activity's form, called with named arguments: no unselect or previous selection row on this picker.
        public JobPickerParams(Action<JobPickerItem> selected,
            Func<Task<IEnumerable<JobPickerItem>>> getItemsAsync,
            Action<JobPickerItem> unSelect,
            Func<Task<bool>> refreshItemsAsync,
            bool previousPickerSelectionVisibility,
            string previousPickerSelectionText,
            PickerType pickerType)
            : this(getItemsAsync, selected, null, refreshItemsAsync, pickerType: pickerType)
        {
        }
    }
}
