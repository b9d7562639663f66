/*
 * Weekday-first full date patterns, one for each ordering, for FormattedAs, For or GetFormatOn.
 */
namespace VelraNia.Locale.DateTimeLocale {
    public class FullDateFormat : IDateTimeFormat {

        public string MonthDayYear => "dddd, MMMM d, yyyy";

        public string DayMonthYear => "dddd, d MMMM yyyy";

        public string YearMonthDay => "dddd, yyyy d MMMM";

    }

}
