using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI
{
    /// <summary>
    /// This interface will provide the capability to resolve the UI view based on requested view interface.
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// This method returns the view for the requested view interface
        /// </summary>
        TView GetView<TView>() where TView : class, IView;

        /// <summary>
        /// This method returns the view for the requested view interface with a param passed to the constructor for that view
        /// </summary>
        TView GetView<TView>(object param) where TView : class, IView;

        /// <summary>
        /// This method returns the PickerView for the requested view interface with a param passed to the constructor for that view
        /// </summary>
        TView GetPickerView<TView, T>(object param) where TView : class, IPickerViewGeneric<T>
            where T : class, ISearchable<T>;

        /// <summary>
        /// This method returns the PickerView for the requested view interface
        /// </summary>
        TView GetPickerView<TView, T>() where TView : class, IPickerViewGeneric<T>
            where T : class, ISearchable<T>;
    }
}
