using System;
using System.Text.RegularExpressions;

// ReSharper disable RedundantExtendsListEntry
// ReSharper disable CheckNamespace
namespace VelraNia.Locale.DateTimeLocale {
    /// <summary>
    /// Formats one local DateTime with the pattern for the chosen order (MDY, DMY or YMD), always
    /// using the invariant culture.
    /// </summary>
    public sealed class CSDateTimeLocale {

        /// <summary>
        /// Matches a single d, M, h or H not already doubled: "M/d/yyyy h:mm" becomes "MM/dd/yyyy
        /// hh:mm", while "dd" and "ddd" are left as they are.
        /// </summary>
        static readonly Regex MatchDateSingleDigits =
            new Regex("(d|M|h|H)(?!\\1)(?<!\\1\\1)", RegexOptions.Singleline | RegexOptions.Compiled);

        public CSDateTimeFormat DateTimeFormat { get; }

        public DateTime LocalDateTime { get; }

        /// <summary>
        /// TwoDigit and ShowSeconds can change after construction; they apply on every later
        /// property read.
        /// </summary>
        public bool TwoDigit { get; set; }

        public bool ShowSeconds { get; set; }

        /// <summary>
        /// Every named property goes through GetFormat, so TwoDigit and ShowSeconds apply to them.
        /// FormattedAs and FormatDate ignore both.
        /// </summary>
        public string FullDateTime => GetFormat(x => x.FullDateTime);

        public string LongDateTime => GetFormat(x => x.LongDateTime);

        public string ShortDateTime => GetFormat(x => x.ShortDateTime);

        public string TinyDateTime => GetFormat(x => x.TinyDateTime);

        public string MicroDateTime => GetFormat(x => x.MicroDateTime);

        public string FullDate => GetFormat(x => x.FullDate);

        public string LongDate => GetFormat(x => x.LongDate);

        public string ShortDate => GetFormat(x => x.ShortDate);

        public string DayShortDate => GetFormat(x => x.DayShortDate);

        public string TinyDate => GetFormat(x => x.TinyDate);

        public string MicroDate => GetFormat(x => x.MicroDate);

        public string DayMicroDate => GetFormat(x => x.DayMicroDate);

        public string WeekDayMicroDate => GetFormat(x => x.WeekDayMicroDate);

        public string DayMonthDate => GetFormat(x => x.DayMonthDate);

        /// <summary>
        /// Example shape: "&lt;DayMicroDate&gt; @ &lt;Time&gt;".
        /// </summary>
        public string AuditLog => $"{GetFormat(x => x.DayMicroDate)} @ {GetFormat(x => x.Time)}";

        public string DayTime => GetFormat(x => x.DayTime);

        public string Time => GetFormat(x => x.Time);

        public string Time24Hour => GetFormat(x => x.Time24Hour);

        public string FileDate => GetFormat(x => x.FileDate);

        public string ShortMonthDay => GetFormat(x => x.ShortMonthDay);

        public string DateRangeSameYearLeft => GetFormat(x => x.DateRangeSameYearLeft);

        public string DateRangeSameYearRight => GetFormat(x => x.DateRangeSameYearRight);

        public string DateRangeSameMonthLeft => GetFormat(x => x.DateRangeSameMonthLeft);

        public string DateRangeSameMonthRight => GetFormat(x => x.DateRangeSameMonthRight);

        public string DateRangePickerSameYearLeft => GetFormat(x => x.DateRangePickerSameYearLeft);

        public string DateRangePickerSameYearRight => GetFormat(x => x.DateRangePickerSameYearRight);

        public string DateRangePickerSameMonthLeft => GetFormat(x => x.DateRangePickerSameMonthLeft);

        public string DateRangePickerSameMonthRight => GetFormat(x => x.DateRangePickerSameMonthRight);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelraNia.Locale.DateTimeLocale.CSDateTimeLocale"/> class.
        /// </summary>
        /// <param name="localDateTime">The local date time to format.</param>
        /// <param name="format">The format for which to display the time in.</param>
        /// <param name="twoDigit">If set to <c>true</c> two digit. Includes double 0 digits, useful for logs.</param>
        /// <param name="showSeconds">If set to <c>true</c> show seconds.</param>
        public CSDateTimeLocale(DateTime localDateTime, CSDateTimeFormat format = CSDateTimeFormat.MDY, bool twoDigit=false, bool showSeconds =false) {
            LocalDateTime = localDateTime;
            DateTimeFormat = format;
            TwoDigit = twoDigit;
            ShowSeconds = showSeconds;
        }

        /// <summary>
        /// Creates a custom format for one-off situations where a presaved option is not available.
        /// </summary>
        /// <returns>The custom format.</returns>
        public static IDateTimeFormat CreateFormat(string mdyFormat = null, string dmyFormat =null, string ymdFormat = null) {
            return new GenericFormat(mdyFormat, dmyFormat, ymdFormat);
        }

        /// <summary>
        /// Gets the formatted date time for a particular format.
        /// </summary>
        /// <returns>The formatted date time based on a particular date time format.</returns>
        /// <param name="format">Date format.</param>
        public string FormattedAs(IDateTimeFormat format) {
            // A null or blank string for the current order falls back to the general pattern in
            // FormatDate.
            return FormattedAs(format.MonthDayYear, format.DayMonthYear, format.YearMonthDay);
        }

        /// <summary>
        /// Gets the formatted date time for a particular format.
        /// </summary>
        /// <returns>The formatted date time based on a particular date time format.</returns>
        /// <param name="mdyFormat">Month-day-year format.</param>
        /// <param name="dmyFormat">Day-month-year format.</param>
        /// <param name="ymdFormat">Year-month-day format.</param>
        public string FormattedAs(string mdyFormat = null, string dmyFormat = null, string ymdFormat =null) {
            // Only the string for the current order is used; the other two are ignored.
            switch (DateTimeFormat) {
                case CSDateTimeFormat.MDY:
                    return FormatDate(mdyFormat);
                case CSDateTimeFormat.DMY:
                    return FormatDate(dmyFormat);
                case CSDateTimeFormat.YMD:
                    return FormatDate(ymdFormat);
                default:
                    throw new NotSupportedException($"The {DateTimeFormat} format is not supported.");
            }
        }

        private string GetFormat(Func<Formats.IDateTimeLocaleFormat, string> formatSelector) {
            string result;

            switch (DateTimeFormat) {
                case CSDateTimeFormat.MDY:
                    result = formatSelector(Formats.MDYFormats);
                    break;
                case CSDateTimeFormat.DMY:
                    result = formatSelector(Formats.DMYFormats);
                    break;
                case CSDateTimeFormat.YMD:
                    result = formatSelector(Formats.YMDFormats);
                    break;
                default:
                    throw new NotSupportedException($"The type {DateTimeFormat} conversion has is not supported.");
            }

            if (TwoDigit)
                result = MatchDateSingleDigits.Replace(result, "$1$1");

            // Any 's' in the pattern, seconds or not, skips this. Otherwise ":mm" becomes
            // ":mm:ss", so "h:mm tt" turns into "h:mm:ss tt"; a pattern without ":mm" is
            // unchanged.
            if (ShowSeconds && result.IndexOf("s") == -1)
                result = result.Replace(":mm", ":mm:ss");

            // With the invariant culture, month and day names and the "/" and ":" separators
            // ignore the device culture.
            return LocalDateTime.ToString(result, System.Globalization.CultureInfo.InvariantCulture);
        }

        private string FormatDate(string format) {
            // The fallback is the invariant general pattern (month/day/year with 24-hour time and
            // seconds), whatever the order.
            if (string.IsNullOrWhiteSpace(format))
                return LocalDateTime.ToString(System.Globalization.CultureInfo.InvariantCulture);

            return LocalDateTime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a date range based on a date range value, using some heuristics to address
        /// ranges so it tries to display a human friendly range.
        /// </summary>
        /// <returns>The date range.</returns>
        /// <param name="to">To.</param>
        /// <param name="separator">Separator.</param>
        public string FormatDateRange(CSDateTimeLocale to, string separator = null) {
            // Each side uses its own locale, so the right-hand text follows to's order and flags.
            // Same-day ranges return only the left FullDate, and the separator is unused.
            separator = separator ?? " - ";
            var l = LocalDateTime;
            var r = to.LocalDateTime;
            // The checks go from coarse to fine. Different years give long dates, the same year
            // gives the same-year pair, and the same month gives the same-month pair.
            if (l.Year != r.Year) {
                return LongDate + separator + to.LongDate;
            }
            if (l.Month != r.Month) {
                return DateRangeSameYearLeft + separator + to.DateRangeSameYearRight;
            }
            if (l.DayOfYear != r.DayOfYear) {
                return DateRangeSameMonthLeft + separator + to.DateRangeSameMonthRight;
            }
            return FullDate;
        }

        /// <summary>
        /// Formats a date range for date pickers that often have less space and different
        /// needs.
        /// </summary>
        /// <returns>The date range for date picker.</returns>
        /// <param name="to">To.</param>
        /// <param name="separator">Separator.</param>
        public string FormatDatePickerRange(CSDateTimeLocale to, string separator = null) {
            // The rules match FormatDateRange; only the same-year and same-month patterns differ,
            // using the picker variants.
            separator = separator ?? " - ";
            var l = LocalDateTime;
            var r = to.LocalDateTime;
            if (l.Year != r.Year) {
                return LongDate + separator + to.LongDate;
            }
            if (l.Month != r.Month) {
                return DateRangePickerSameYearLeft + separator + to.DateRangePickerSameYearRight;
            }
            if (l.DayOfYear != r.DayOfYear) {
                return DateRangePickerSameMonthLeft + separator + to.DateRangePickerSameMonthRight;
            }
            return FullDate;
        }

    }
}
