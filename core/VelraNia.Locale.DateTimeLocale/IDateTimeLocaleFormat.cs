// ReSharper disable CheckNamespace
namespace VelraNia.Locale.DateTimeLocale {
    /// <summary>
    /// Formatting options for date times.
    /// </summary>
    internal partial class Formats {

        /// <summary>
        /// These are stateless, so one shared instance per field order is enough.
        /// </summary>
        internal static readonly MDYDateTime MDYFormats = new MDYDateTime();
        internal static readonly DMYDateTime DMYFormats = new DMYDateTime();
        internal static readonly YMDDateTime YMDFormats = new YMDDateTime();

        /// <summary>
        /// A class that defines different formats according to this specification.
        /// </summary>
        internal interface IDateTimeLocaleFormat {
            string FullDateTime { get; }
            string LongDateTime { get; }
            string ShortDateTime { get; }
            string TinyDateTime { get; }
            string MicroDateTime { get; }

            string FullDate { get; }
            string LongDate { get; }
            string ShortDate { get; }
            string DayShortDate { get; }
            string TinyDate { get; }
            string MicroDate { get; }
            string DayMicroDate { get; }
            string WeekDayMicroDate { get; }
            string DayMonthDate { get; }

            string DayTime { get; }
            string Time { get; }
            string Time24Hour { get; }

            /// <summary>
            /// Patterns here should avoid characters that file systems reject.
            /// </summary>
            string FileDate { get; }

            string ShortMonthDay { get; }

            /// <summary>
            /// Left formats the start of a range and Right the end. Fields shared by both ends
            /// appear on only one side, so together they name the year and month once.
            /// </summary>
            string DateRangeSameYearLeft { get; }
            string DateRangeSameYearRight { get; }

            /// <summary>
            /// Used when both ends fall in the same month, so usually only the day is repeated.
            /// </summary>
            string DateRangeSameMonthLeft { get; }
            string DateRangeSameMonthRight { get; }

            /// Used in date pickers and other in-context displays where there is square space, but the
            /// year is still important as it is in close proximity
            string DateRangePickerSameYearLeft { get; }
            string DateRangePickerSameYearRight { get; }

            /// Used in date pickers and other in-context displays where there is square space, but the
            /// year is still important as it is in close proximity
            string DateRangePickerSameMonthLeft { get; }
            string DateRangePickerSameMonthRight { get; }
        }

    }
}
