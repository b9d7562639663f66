/*
 * Adds an add button to the generic task picker. ShowAddButton toggles it, AddButtonTapped streams
 * its taps and PushAddTaskView opens the add-task screen.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.Views;


namespace VelraNia.Mobile.UI.TimeTracking.TaskPicker
{
    public interface ITaskPickerView : IPickerViewGeneric<TaskPickerItem>, IView
    {
        IObservable<object> AddButtonTapped { get; }

        void ShowAddButton(bool show);

        void PushAddTaskView();
    }
}
