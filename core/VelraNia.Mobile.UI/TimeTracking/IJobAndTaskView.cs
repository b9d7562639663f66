/*
 * Shared contract for job and task picking screens: it emits search text, refresh and data-change
 * events, takes any list of reference-type items, and controls the loading, refreshing and warning
 * display.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public interface IJobAndTaskView : IView
    {
        IObservable<string> SearchTextChanged { get; }
        IObservable<object> DataRefreshed { get; }
        IObservable<bool> DataChanged { get; }
        void SetData<T>(IEnumerable<T> data) where T : class;
        void PopView();
        void ShowLoading(string message);
        void HideLoading();
        void StopRefreshing();
        void ShowWarning(string body, string title, string actionString);
    }
}
