/*
 * Contact picker: a generic picker of ContactPickerItem that also satisfies
 * ICommunicationChildView and can show or hide its contact search.
 */
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Customers
{
    public interface IContactsListView : IPickerViewGeneric<ContactPickerItem>, IView, ICommunicationChildView
    {
        void ShowContactSearch(bool show);
    }
}
