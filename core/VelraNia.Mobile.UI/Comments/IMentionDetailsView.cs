/*
 * A view that shows the details of one employee for a mention.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
    public interface IMentionDetailsView : IView
    {
        void LoadEmployee(Employee employee);
    }
}
