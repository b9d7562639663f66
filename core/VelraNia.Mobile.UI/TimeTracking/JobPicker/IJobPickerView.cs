/*
 * Job picker built on the generic picker. It adds an add-button stream and visibility, a push to
 * the add job view, and an embedded search bar toggle that defaults to true.
 */
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.JobPicker
{
    public interface IJobPickerView : IPickerViewGeneric<JobPickerItem>, IView
    {
        public IObservable<object> AddButtonTapped { get; }

        void ShowAddButton(bool show);

        void PushAddJobView();

        void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = true);
    }
}
