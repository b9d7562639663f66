/*
 * Month-first counterparts used when the format is MDY, read through the shared Formats.MDYFormats
 * instance. Every member returns a fixed custom pattern, which CSDateTimeLocale adjusts for
 * TwoDigit and ShowSeconds and then formats with the invariant culture.
 */
namespace VelraNia.Locale.DateTimeLocale {
    internal partial class Formats {

        internal class MDYDateTime : IDateTimeLocaleFormat {

            string IDateTimeLocaleFormat.FullDateTime => "dddd, MMMM d, yyyy h:mm tt";

            string IDateTimeLocaleFormat.LongDateTime => "MMMM d, yyyy h:mm tt";

            string IDateTimeLocaleFormat.ShortDateTime => "M/d/yyyy h:mm tt";

            string IDateTimeLocaleFormat.TinyDateTime => "M/d/yy h:mm tt";

            string IDateTimeLocaleFormat.MicroDateTime => "M/d h:mm tt";

            string IDateTimeLocaleFormat.FullDate => "dddd, MMMM d, yyyy";

            string IDateTimeLocaleFormat.LongDate => "MMMM d, yyyy";

            string IDateTimeLocaleFormat.ShortDate => "M/d/yyyy";

            string IDateTimeLocaleFormat.DayShortDate => "ddd M/d/yyyy";

            string IDateTimeLocaleFormat.TinyDate => "M/d/yy";

            string IDateTimeLocaleFormat.MicroDate => "M/d";

            string IDateTimeLocaleFormat.DayMicroDate => "ddd M/d";

            string IDateTimeLocaleFormat.WeekDayMicroDate => "dddd, M/d";

            string IDateTimeLocaleFormat.DayMonthDate => "ddd, MMM d";

            string IDateTimeLocaleFormat.DayTime => "dddd, h:mm tt";

            string IDateTimeLocaleFormat.Time => "h:mm tt";

            string IDateTimeLocaleFormat.Time24Hour => "HH:mm";

            /// <summary>
            /// Already zero-padded, so TwoDigit leaves it unchanged, and with no ':mm' ShowSeconds
            /// leaves it unchanged too; underscores keep '/' out of the result.
            /// </summary>
            string IDateTimeLocaleFormat.FileDate => "MM_dd_yyyy";

            string IDateTimeLocaleFormat.ShortMonthDay => "MMM d";

            string IDateTimeLocaleFormat.DateRangeSameYearLeft => "MMMM d";

            string IDateTimeLocaleFormat.DateRangeSameYearRight => "MMMM d, yyyy";

            string IDateTimeLocaleFormat.DateRangeSameMonthLeft => "MMMM d";

            /// <summary>
            /// For two days in one month, FormatDateRange joins 'MMMM d' with this to give 'March 3
            /// - 9' followed by ', ' and the year. Different months in one year use the SameYear
            /// pair instead, giving 'March 3 - April 9, ' and the year.
            /// </summary>
            string IDateTimeLocaleFormat.DateRangeSameMonthRight => "d, yyyy";

            string IDateTimeLocaleFormat.DateRangePickerSameYearLeft => "MMM d";

            string IDateTimeLocaleFormat.DateRangePickerSameYearRight => "MMM d, yyyy";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthLeft => "MMM d";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthRight => "d, yyyy";

        }

    }

}
