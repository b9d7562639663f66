using System;

#nullable enable

namespace VelraNia.Mobile.Views
{
    /// <summary>
    /// This is a "passive" view to support the passive view pattern popularized by Martin Fowler.
    /// There is such a thing as an "active" view (such as WPF) which will bind directly to the
    /// model, but we're not using those here.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Notifies the observer when the view is ready.
        /// </summary>
        IObservable<IView> ViewReady { get; }

        /// <summary>
        /// Notifies the observer when the view is visble.
        /// </summary>
        IObservable<bool> IsVisible { get; }

        /// <summary>
        /// Let's the view's observer know that an error happened.
        /// </summary>
        /// <param name="message">Error message</param>
        void OnError(string message);

    }
}
