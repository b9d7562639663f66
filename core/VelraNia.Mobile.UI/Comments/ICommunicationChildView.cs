/*
 * Operations shared by communication child views: select a record, refresh, dismiss the keyboard.
 */
namespace VelraNia.Mobile.UI.Comments
{
    public interface ICommunicationChildView
    {
        bool SelectElement(object record);

        bool RefreshData();

        void DismissKeyboard();
    }
}
