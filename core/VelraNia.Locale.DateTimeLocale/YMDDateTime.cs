/*
 * Year-first patterns used when the format is YMD, read through Formats.YMDFormats; as with the
 * other orderings, CSDateTimeLocale applies the TwoDigit and ShowSeconds edits and formats with
 * the invariant culture.
 */
namespace VelraNia.Locale.DateTimeLocale {
    internal partial class Formats {

        internal class YMDDateTime : IDateTimeLocaleFormat {

            string IDateTimeLocaleFormat.FullDateTime => "dddd yyyy MMMM d h:mm tt";

            string IDateTimeLocaleFormat.LongDateTime => "yyyy MMMM d h:mm tt";

            string IDateTimeLocaleFormat.ShortDateTime => "yyyy/M/d h:mm tt";

            string IDateTimeLocaleFormat.TinyDateTime => "yy/M/d h:mm tt";

            /// <summary>
            /// MicroDateTime, MicroDate and the other micro forms drop the year and fall back to
            /// month-first order, like MDY.
            /// </summary>
            string IDateTimeLocaleFormat.MicroDateTime => "M/d h:mm tt";

            string IDateTimeLocaleFormat.FullDate => "dddd yyyy MMMM d";

            string IDateTimeLocaleFormat.LongDate => "yyyy MMMM d";

            string IDateTimeLocaleFormat.ShortDate => "yyyy/M/d";

            string IDateTimeLocaleFormat.DayShortDate => "ddd yyyy/M/d";

            string IDateTimeLocaleFormat.TinyDate => "yy/M/d";

            string IDateTimeLocaleFormat.MicroDate => "M/d";

            string IDateTimeLocaleFormat.DayMicroDate => "ddd M/d";

            string IDateTimeLocaleFormat.WeekDayMicroDate => "dddd M/d";

            string IDateTimeLocaleFormat.DayMonthDate => "ddd MMM d";

            string IDateTimeLocaleFormat.DayTime => "dddd, h:mm tt";

            string IDateTimeLocaleFormat.Time => "h:mm tt";

            string IDateTimeLocaleFormat.Time24Hour => "HH:mm";

            /// <summary>
            /// Zero-padded year-first order, so names built from it sort chronologically as plain
            /// text.
            /// </summary>
            string IDateTimeLocaleFormat.FileDate => "yyyy_MM_dd";

            string IDateTimeLocaleFormat.ShortMonthDay => "MMM d";

            string IDateTimeLocaleFormat.DateRangeSameYearLeft => "yyyy MMMM d";

            string IDateTimeLocaleFormat.DateRangeSameYearRight => "MMMM d";

            string IDateTimeLocaleFormat.DateRangeSameMonthLeft => "yyyy MMMM d";

            /// <summary>
            /// Range patterns put the year on the left side, so the right side repeats only what
            /// changed: the same month gives 'yyyy March 3 - 9' with the year filled in. The %
            /// keeps a lone d the custom day specifier instead of the standard short-date format.
            /// </summary>
            string IDateTimeLocaleFormat.DateRangeSameMonthRight => "%d";

            string IDateTimeLocaleFormat.DateRangePickerSameYearLeft => "yyyy MMM d";

            string IDateTimeLocaleFormat.DateRangePickerSameYearRight => "MMM d";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthLeft => "yyyy MMM d";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthRight =>  "%d";

        }

    }

}
