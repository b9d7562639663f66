/*
 * Lets a picker show or hide an add button and report taps on it.
 */
using System;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public interface IJobTaskPickerBase
    {
        IObservable<object> AddButtonTapped { get; }
        void ShowAddButton(bool show);
    }
}
