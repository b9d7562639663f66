/*
 * Picker parameters for the job and customer search. The data loader and refresh callback start as
 * null and are assigned by the search driver when its view appears. There is also an optional
 * view-more callback that receives an item type and a string.
 */
using System;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerSearchViewParam : PickerParamsBase<JobCustomerSearchItem>
    {
        public Action<(PickerDataItemType, string)> ViewMoreCallback { get; set; }

        /// <summary>
        /// The nulls go to the base as getData and dataRefreshed, in the base's parameter order.
        /// </summary>
        public JobCustomerSearchViewParam(Action<JobCustomerSearchItem> itemSelected, 
                                      Action<string> searchChanged, 
                                      string initialSearchText = null,
                                      PickerType pickerType = PickerType.JobAndCustomerSearch) : base(
            null, 
            itemSelected, 
            searchChanged, 
            null,
            pickerType,
            initialSearchText)
        {
            
        }
    }
}
