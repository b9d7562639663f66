/*
 * Contract for the crew clock screen. The view exposes user gestures as observable streams: clock
 * action, employee search text, employee and section taps as ints, and sync. It is driven to load
 * crew data, show alerts, loading and success states, and push the confirm, task picker and job
 * picker screens. Alert and action sheet answers come back through callbacks rather than streams.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.CrewClock
{
    public interface ICrewClockIndexView : IView
    {
        public IObservable<object> ClockActionTapped { get; }

        public IObservable<string> EmployeeSearchText { get; }

        public IObservable<int> EmployeeTap { get; }

        public IObservable<int> SectionTap { get; }

        public IObservable<object> SyncActionTap { get; }

        void SetCrewObservables(List<object> crewModel);

        /// <summary>
        /// Actions is a SortedDictionary keyed by CrewClockOptionType, so options enumerate in
        /// ascending enum value order. The callback receives the chosen option or an Exception.
        /// </summary>
        void OnActionButtonTapped(string title, SortedDictionary<CrewClockOptionType, string> actions, Action<CrewClockOptionType, Exception> callback);

        /// <summary>
        /// The body comes first, then the title, then the action text.
        /// </summary>
        void ShowWarningAlert(string body, string title, string actionString);

        void ShowWarningAlertWithCallBack(string body, string title, string action,
            Action<bool, Exception> callback);

        void ShowConfirmationAlertAsync(string body, string title, string confirmAction, string cancelAction, Action<bool, Exception> callback);

        void HideLoading();

        void ShowLoading(string message);

        void ShowSuccess(string message);

        void PushCrewClockConfirmView(CrewClockConfirmParams paramz);

        void PushTaskPickerView(TaskPickerParams paramz);

        void PushJobPicker(TimeTracking.JobPicker.JobPickerParams param);
    }
}
