namespace VelraNia.Locale.DateTimeLocale {
    /// <summary>
    /// A class that defines different formats according to this specification.
    /// </summary>
    public interface IDateTimeFormat {

        /// <summary>
        /// There is one pattern per field order. Callers choose one through CSDateTimeFormat.
        /// </summary>
        string MonthDayYear { get; }
        string DayMonthYear { get; }
        string YearMonthDay { get; }

    }

}
