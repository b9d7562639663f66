using System;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    /// <summary>
    /// Several members return bool, so a caller can tell whether the view carried out the request.
    /// </summary>
    public interface IQuoteCommunicationIndexView : IView
    {
        IObservable<int> OnTabTapped { get; }


        /// <summary>
        /// The emitted string may be null, so subscribers must handle a null value.
        /// </summary>
        IObservable<string?> OnButtonTapped { get; }

        IObservable<int> OnViewHorizontallyScrolled { get; }

        bool SetViewData(ICommunicationIndexViewsModel data);

        /// <summary>
        /// The button is untyped and nullable, so implementations must accept null.
        /// </summary>
        bool SetButtonView(object? button);

        void ShowLoading(string message);

        void HideLoading();

        bool SelectTab(int tab);

        /// <summary>
        /// Selects a view element using some reference to it such as a view type and a view model.
        /// </summary>
        /// <param name="type">The view type</param>
        /// <param name="record">The view element reference</param>
        /// <returns>The result whether the view was actually selected.</returns>
        bool SelectChildViewElement(Type type, Object record);

        void NavigateToView(IView view, string tag, string title);

        void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody);
    }
}
