/*
 * Shared picker contract. Items must be classes implementing ISearchable<T>. The view emits
 * refresh, search text and the selected item, and accepts data tagged with a PickerType.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Pickers
{
    public interface IPickerViewGeneric<T> : IView where T : class, ISearchable<T>
    {
        public IObservable<object> DataRefreshed { get; }

        public IObservable<string> SearchTextChanged { get; }

        public IObservable<T> ItemSelected { get; }

        void SetData(IEnumerable<T> data, PickerType pickerType);

        void PopView();

        void ShowLoading(string message);

        void HideLoading();

        void StopRefreshing();

        /// <summary>
        /// Sets the label text and its visibility in one call.
        /// </summary>
        void SetSearchResultsLabelText(string text, bool show);
    }
}
