/*
 * Declares placing and removing the notification for one reminder, each reporting a bool, and
 * removing notifications for a batch of scheduled reminders.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Reminders;

namespace VelraNia.Mobile.Services.Reminders
{
    public interface IReminderSchedulingService
    {
        bool ScheduleReminderNotification(Reminder reminder);
        bool UnScheduleReminderNotification(Reminder reminder);
        void RemoveAllReminderNotifications(IEnumerable<Reminder> scheduledReminders);
    }
}
