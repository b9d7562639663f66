/*
 * Contract for a plain text screen with a header, a body, a back-tap stream and a pop method.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public interface IHIMLTView : IView
    {
        IObservable<object> BackTapped { get; }

        void SetHeadertext(string headerText);

        void SetBodyText(string bodyText);

        void PopView();
    }
}
