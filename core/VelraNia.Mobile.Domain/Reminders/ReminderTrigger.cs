/*
 * Base stored trigger keyed by Guid, with an Enabled flag. ReminderId is indexed to speed lookups
 * by reminder.
 */
using SQLite.Net.Attributes;
using System;

namespace VelraNia.Mobile.Domain.Reminders
{
    public class ReminderTrigger
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid ReminderId { get; set; }

        public bool Enabled { get; set; }
    }
}
