namespace VelraNia.Mobile.Domain.Reminders
{
    /// <summary>
    /// Matches ReminderRecurrenceType Daily and Weekly; there is no None value here.
    /// </summary>
    public static class RecurrenceType
    {
        public const int Daily = 0;

        public const int Weekly = 1;
    }
}
