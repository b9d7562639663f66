/*
 * Employee picker built on the generic picker, adding an add-button stream and visibility toggles.
 */
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.Pickers.EmployeePicker
{
    public interface IEmployeePickerView : IPickerViewGeneric<EmployeePickerItem>, IView
    {
        public IObservable<object> AddButtonTapped { get; }

        void ShowAddButton(bool show);

        /// <summary>
        /// Defaults to true, so a bare call makes the bar visible.
        /// </summary>
        void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = true);
    }
}
