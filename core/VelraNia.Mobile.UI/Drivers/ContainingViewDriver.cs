/*
 * Base for view drivers whose view hosts tagged child views in named containers. It forwards
 * placing and fetching a child by container id to that view.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Drivers
{
    public abstract class ContainingViewDriver<TView> : ViewDriver<TView>
        where TView : class, IView, IContainingView
    {
        protected void SetChildView(ITaggedView child, string containerId) => View.SetView(child, containerId);
        protected ITaggedView GetChild(string containerId) => View.GetView(containerId);
    }
}
