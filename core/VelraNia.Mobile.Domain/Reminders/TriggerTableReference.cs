/*
 * Pairs a Guid with a table name string.
 */
using System;

namespace VelraNia.Mobile.Domain.Reminders
{
    public class TriggerTableReference
    {
        public Guid Id { get; set; }

        public string TableName { get; set; }
    }
}
