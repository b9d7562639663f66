/*
 * Customer picker built on the generic picker, adding toggles for the add-customer button and for
 * search.
 */
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Customers
{
    public interface ICustomerPickerView : IPickerViewGeneric<CustomerPickerItem>, IView
    {
        void ShowAddCustomerButton(bool show);

        void ShowSearch(bool show);
    }
}
