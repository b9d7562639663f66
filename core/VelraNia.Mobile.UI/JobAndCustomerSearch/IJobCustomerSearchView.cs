/*
 * Combined job and customer picker whose view-more event carries the item type and the current
 * search term as a tuple.
 */
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public interface IJobCustomerSearchView : IPickerViewGeneric<JobCustomerSearchItem>, IView
    {
        public IObservable<(PickerDataItemType itemType, string searchTerm)> ViewMoreTapped { get; }
    }
}
