/*
 * Holds three caller-supplied patterns from CreateFormat; a null or blank pattern makes FormatDate
 * fall back to the invariant default ToString.
 */
namespace VelraNia.Locale.DateTimeLocale {
    internal class GenericFormat : IDateTimeFormat {

        public string MonthDayYear { get; }

        public string DayMonthYear { get; }

        public string YearMonthDay { get; }

        public GenericFormat(string mdy, string dmy, string ymd) {
            MonthDayYear = mdy;
            DayMonthYear = dmy;
            YearMonthDay = ymd;
        }

    }
}
