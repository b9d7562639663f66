/*
 * Declares saving, deleting and querying reminders. Two observables publish reminders as they
 * change or are deleted, so listeners need not poll.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Reminders;

namespace VelraNia.Mobile.Services.Reminders
{
    public interface IReminderService
    {
        IObservable<Reminder> ChangedReminders { get; }
        IObservable<Reminder> DeletedReminders { get; }

        void SaveReminder(Reminder reminder);
        void DeleteReminder(Reminder reminder);
        /// <summary>
        /// Unlike SetReminderScheduled, this returns the Reminder, addressed by its Guid, after its
        /// enabled flag is set.
        /// </summary>
        Reminder SetReminderEnabled(Guid reminderId, bool isEnabled);
        void SetReminderScheduled(Guid reminderId, bool isScheduled);
        IEnumerable<Reminder> GetEmployeeReminders(int employeeId);
        IEnumerable<Reminder> GetScheduledReminders();
    }
}
