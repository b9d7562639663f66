/*
 * Day-first patterns that CSDateTimeLocale.GetFormat uses when its format is DMY. They are reached
 * only through the explicit IDateTimeLocaleFormat members of the shared Formats.DMYFormats
 * instance. Each pattern goes to DateTime.ToString with the invariant culture, so month and
 * weekday names are English and tt prints AM or PM. Before that call, TwoDigit doubles lone d, M,
 * h and H letters, and ShowSeconds inserts ':ss' after ':mm'.
 */
namespace VelraNia.Locale.DateTimeLocale {
    internal partial class Formats {

        internal class DMYDateTime : IDateTimeLocaleFormat {

            string IDateTimeLocaleFormat.FullDateTime => "dddd d MMMM yyyy h:mm tt";

            string IDateTimeLocaleFormat.LongDateTime => "d MMMM yyyy h:mm tt";

            /// <summary>
            /// With TwoDigit this becomes 'dd/MM/yyyy hh:mm tt'; with ShowSeconds it becomes
            /// 'd/M/yyyy h:mm:ss tt'.
            /// </summary>
            string IDateTimeLocaleFormat.ShortDateTime => "d/M/yyyy h:mm tt";

            string IDateTimeLocaleFormat.TinyDateTime => "d/M/yy h:mm tt";

            string IDateTimeLocaleFormat.MicroDateTime => "d/M h:mm tt";

            string IDateTimeLocaleFormat.FullDate => "dddd d MMMM yyyy";

            string IDateTimeLocaleFormat.LongDate => "d MMMM yyyy";

            string IDateTimeLocaleFormat.ShortDate => "d/M/yyyy";

            string IDateTimeLocaleFormat.DayShortDate => "ddd d/M/yyyy";

            string IDateTimeLocaleFormat.TinyDate => "d/M/yy";

            string IDateTimeLocaleFormat.MicroDate => "d/M";

            string IDateTimeLocaleFormat.DayMicroDate => "ddd d/M";

            string IDateTimeLocaleFormat.WeekDayMicroDate => "dddd d/M";

            string IDateTimeLocaleFormat.DayMonthDate => "ddd d MMM";

            string IDateTimeLocaleFormat.DayTime => "dddd, h:mm tt";

            string IDateTimeLocaleFormat.Time => "h:mm tt";

            string IDateTimeLocaleFormat.Time24Hour => "HH:mm";

            string IDateTimeLocaleFormat.FileDate => "dd_MM_yyyy";

            string IDateTimeLocaleFormat.ShortMonthDay => "d MMM";

            string IDateTimeLocaleFormat.DateRangeSameYearLeft => "d MMMM";

            string IDateTimeLocaleFormat.DateRangeSameYearRight => "d MMMM yyyy";

            /// <summary>
            /// The % makes a lone d the custom day-of-month specifier rather than the standard
            /// short-date format; FormatDateRange joins it with the right side to give '3 - 9
            /// March' plus the year.
            /// </summary>
            string IDateTimeLocaleFormat.DateRangeSameMonthLeft => "%d";

            string IDateTimeLocaleFormat.DateRangeSameMonthRight => "d MMMM yyyy";

            string IDateTimeLocaleFormat.DateRangePickerSameYearLeft => "d MMM";

            string IDateTimeLocaleFormat.DateRangePickerSameYearRight => "d MMM yyyy";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthLeft => "%d";

            string IDateTimeLocaleFormat.DateRangePickerSameMonthRight => "d MMM yyyy";

        }

    }

}
