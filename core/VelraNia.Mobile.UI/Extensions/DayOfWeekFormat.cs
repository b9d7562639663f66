namespace VelraNia.Mobile.UI.Extensions
{
    /// <summary>
    /// The name lengths <see cref="DateTimeExtension.GetDayOfWeekString"/> writes.
    /// </summary>
    public static class DayOfWeekFormat
    {
        /// <summary>
        /// Only these two lengths are defined, and callers pass them as plain ints.
        /// </summary>
        public const int Full = 0;
        public const int Short = 1;
    }
}
