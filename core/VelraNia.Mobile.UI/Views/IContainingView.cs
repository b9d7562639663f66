/*
 * Contract for a view that places child tagged views and looks them up by a container tag string.
 */
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Views
{
    public interface IContainingView : IView
    {
        void SetView(ITaggedView injectee, string containerTag);

        ITaggedView GetView(string containerTag);
    }
}
