using System;

namespace VelraNia.Locale.DateTimeLocale {
    // ReSharper disable once InconsistentNaming
    public static class CSDateTimeFormatExtensions {

        /// <summary>
        /// The format's three patterns are handed to the overload below, so a null format throws
        /// before any selection happens.
        /// </summary>
        public static string GetFormatOn(this CSDateTimeFormat source, IDateTimeFormat format) {
            return GetFormatOn(source, format.MonthDayYear, format.DayMonthYear, format.YearMonthDay);
        }

        /// <summary>
        /// Gets the format for a format source using a particular format.
        /// </summary>
        /// <returns>
        /// The format for a format source using a particular format.
        /// </returns>
        public static string GetFormatOn(this CSDateTimeFormat source, string mdyFormat = null, string dmyFormat = null, string ymdFormat = null) {
            // Any value outside MDY, DMY and YMD, such as an undefined cast integer, falls back to
            // the month-day-year pattern.
            switch (source) {
                case CSDateTimeFormat.MDY:
                    return mdyFormat;
                case CSDateTimeFormat.DMY:
                    return dmyFormat;
                case CSDateTimeFormat.YMD:
                    return ymdFormat;
                default:
                    return mdyFormat;
            }

        }

        /// <summary>
        /// Gets the format for this format using a calendar date.
        /// </summary>
        /// <returns>The format for this format using a calendar date.</returns>
        /// <param name="source">Source.</param>
        /// <param name="format">Format.</param>
        public static string For(this IDateTimeFormat source, CSDateTimeFormat format) {
            // Unknown enum values fall back to MonthDayYear, as in GetFormatOn. A null source
            // throws.
            switch (format) {
                case CSDateTimeFormat.MDY:
                    return source.MonthDayYear;
                case CSDateTimeFormat.DMY:
                    return source.DayMonthYear;
                case CSDateTimeFormat.YMD:
                    return source.YearMonthDay;
                default:
                    return source.MonthDayYear;
            }

        }

        /// <summary>
        /// Formats a DateTime using the various date formats.
        /// </summary>
        /// <returns>The Locale for a Date.</returns>
        /// <param name="format">Format.</param>
        /// <param name="dt">Time.</param>
        /// <param name="twoDigit">If set to <c>true</c> two digit.</param>
        /// <param name="showSeconds">If set to <c>true</c> show seconds.</param>
        public static CSDateTimeLocale Formats(this CSDateTimeFormat format, DateTime dt, bool twoDigit =false, bool showSeconds =false) {
            // Each call builds a new locale. The flags are passed through unchanged.
            return new CSDateTimeLocale(dt, format, twoDigit, showSeconds);
        }

        /// <summary>
        /// Formats the range.
        /// </summary>
        /// <returns>The range.</returns>
        /// <param name="format">Format.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="separator">Separator.</param>
        public static string FormatRange(this CSDateTimeFormat format, DateTime from, DateTime to, string separator =null) {
            // Both ends use the same field order, so the range reads consistently. The separator,
            // null included, is left to FormatDateRange.
            CSDateTimeLocale l = new CSDateTimeLocale(from, format);
            CSDateTimeLocale r = new CSDateTimeLocale(to, format);
            return l.FormatDateRange(r, separator);
        }

    }
}
