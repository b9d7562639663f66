/*
 * Stored reminder keyed by Guid. Its trigger and actions are not columns, so they have to be
 * loaded and saved through their own rows.
 */
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Domain.Reminders
{
    public class Reminder
    {
        /// <summary>
        /// The calendar and behavior codes are 0 and 1, and the negative codes form a separate
        /// pair.
        /// </summary>
        public const int TriggerTypeCalendar = 0;
        public const int TriggerTypeBehavior = 1;

        public const int TriggerTypeOneOff = -1;
        public const int TriggerTypeRecurring = -2;

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public int EmployeeId { get; set; }

        public bool IsScheduled { get; set; }

        public DateTime CreatedDate { get; set; }

        [Ignore]
        public ReminderTrigger Trigger { get; set; }

        [Ignore]
        public IReadOnlyList<ReminderAction> Actions { get; set; } = new List<ReminderAction>();

        [Ignore]
        public bool HasActions => !Actions.IsNullOrEmpty();
    }
}
