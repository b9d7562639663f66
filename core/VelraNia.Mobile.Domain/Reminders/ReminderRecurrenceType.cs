namespace VelraNia.Mobile.Domain.Reminders
{
    /// <summary>
    /// None is -1, so the default value 0 means Daily.
    /// </summary>
    public enum ReminderRecurrenceType
    {
        None = -1,
        Daily = 0,
        Weekly = 1
    }
}
