/*
 * Pushes a view chosen by its type, optionally passing a parameter of any type.
 */
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Navigation
{
    public interface IAppNavigationService
    {
        void Push<TView>() where TView : class, IView;

        void Push<TView, TModel>(TModel parameter) where TView : class, IView;
    }
}
