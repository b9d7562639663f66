/*
 * Month and day only patterns; the YMD ordering reuses month-first 'M/d'.
 */
namespace VelraNia.Locale.DateTimeLocale {
    public class MonthAndDayFormat : IDateTimeFormat {

        public string MonthDayYear => "M/d"; 

        public string DayMonthYear => "d/M";

        public string YearMonthDay => "M/d";

    }

}
