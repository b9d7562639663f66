/*
 * Contract for the reminder list. Taps, adds, resets and toggles are streamed, with each toggle
 * carrying a reminder Guid paired with a Boolean. The reset confirmation answers through a
 * callback taking a Boolean and a nullable Exception.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.UI.Dialogs;

#nullable enable

namespace VelraNia.Mobile.Views
{
    public interface IReminderIndexView : IView
    {
        IObservable<Reminder> ReminderTapped { get; }

        IObservable<(Guid reminderId, Boolean isEnabled)> ReminderToggled { get; }

        IObservable<Object?> AddTapped { get; }

        IObservable<Object?> ResetToDefaultsTapped { get; }

        void OnRemindersLoaded(IEnumerable<Reminder> reminders);

        void OnReminderChanged(Reminder reminder);

        void ConfirmResetToDefaults(ConfirmDialog dialog, Action<Boolean, Exception?> didConfirm);
    }
}
