/*
 * Carries the employee picker's data, selection, search and refresh callbacks to the shared picker
 * base, adding only whether the built-in search bar is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Pickers.EmployeePicker
{
    public class EmployeePickerParams : PickerParamsBase<EmployeePickerItem>
    {
        public bool ShowEmbeddedSearchBar { get; }

        /// <summary>
        /// By default the search bar shows, there is no starting search text, and the picker is
        /// tagged as the employee picker; the base takes the picker type before the initial text,
        /// the reverse of this signature.
        /// </summary>
        public EmployeePickerParams(Func<Task<IEnumerable<EmployeePickerItem>>> getData,
                                    Action<EmployeePickerItem> itemSelected,
                                    Action<string> searchTextChanged,
                                    Func<Task<bool>> dataRefreshed,
                                    bool showEmbeddedSearchBar = true,
                                    string initialSearchText = null,
                                    PickerType pickerType = PickerType.EmployeePicker)
            : base(getData, itemSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        {
            ShowEmbeddedSearchBar = showEmbeddedSearchBar;
        }
    }
}
