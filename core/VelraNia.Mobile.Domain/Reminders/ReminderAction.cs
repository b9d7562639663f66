/*
 * Stored reminder action keyed by Guid and linked to its reminder through ReminderId. It holds
 * action and argument text and a Guid StateTriggerFilterId.
 */
using System;
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Reminders
{
    public class ReminderAction
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid ReminderId { get; set; }

        public string Action { get; set; }

        public string ActionArgument { get; set; }

        public Guid StateTriggerFilterId { get; set; }
    }
}
