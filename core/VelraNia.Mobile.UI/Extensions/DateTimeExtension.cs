/*
 * Formats durations, times of day, weekdays and minute counts as short localized display strings.
 * The duration formatters read only the Days, Hours, Minutes and Seconds components of a TimeSpan,
 * so fractions of a second are dropped and negative components never count as a positive part. The
 * double and short minute-count overloads convert to int and reuse the int versions. Weekday names
 * come from three tables chosen by a format code.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Lists only the day, hour and minute parts that are positive, each number followed by its
        /// suffix and separated by spaces. For example, 1 day, 0 hours and 5 minutes gives "1" plus
        /// DaySuffix, then "5" plus MinuteSuffix. Seconds are ignored.
        /// </summary>
        public static string GetDayHourMinuteString(this TimeSpan duration)
        {
            var outputList = new List<string>();

            if (duration.Days > 0)
                outputList.Add(string.Format("{0}{1}", duration.Days, LocalizedStrings.DaySuffix));

            if (duration.Hours > 0)
                outputList.Add(string.Format("{0}{1}", duration.Hours, LocalizedStrings.HourSuffix));

            if (duration.Minutes > 0)
                outputList.Add(string.Format("{0}{1}", duration.Minutes, LocalizedStrings.MinuteSuffix));

            // Reached when no part is positive, for example a 45-second span or a negative span,
            // so the caller always gets text.
            if (outputList.Count == 0)
                return "0" + LocalizedStrings.MinuteSuffix;

            return string.Join(" ", outputList);
        }

        /// <summary>
        /// Same rules as GetDayHourMinuteString, but days are folded into the hour count. For
        /// example, 1 day, 3 hours and 10 minutes gives 27 hours and 10 minutes.
        /// </summary>
        public static string GetHourMinuteString(this TimeSpan duration)
        {
            var outputList = new List<string>();

            if (duration.Days > 0 || duration.Hours > 0)
                outputList.Add(string.Format("{0}{1}", duration.Days * 24 + duration.Hours, LocalizedStrings.HourSuffix));

            if (duration.Minutes > 0)
                outputList.Add(string.Format("{0}{1}", duration.Minutes, LocalizedStrings.MinuteSuffix));

            if (outputList.Count == 0)
                return "0" + LocalizedStrings.MinuteSuffix;

            return string.Join(" ", outputList);
        }

        /// <summary>
        /// Clock-style hh:mm:ss built from the Hours component alone, so whole days are not shown.
        /// For example, 1 day and 2 hours displays as 02:00:00.
        /// </summary>
        public static string GetChronometerString(this TimeSpan duration)
        {
            return $"{duration.Hours:D2}:{duration.Minutes:D2}:{duration.Seconds:D2}";
        }

        /// <summary>
        /// Under one hour the hour field is omitted and minutes are unpadded: 5 min 7 s gives
        /// "5:07". When days are present they fold into hours: 1 day 2 h 3 m 4 s gives "26:03:04".
        /// </summary>
        public static string ElapsedTime(this TimeSpan elapsed)
        {
            if (elapsed.Days > 0 || elapsed.Hours > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", elapsed.Days * 24 + elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
            }

            return string.Format("{0}:{1:00}", elapsed.Minutes, elapsed.Seconds);
        }

        /// <summary>
        /// Converts the 24-hour clock to 12-hour form. Hour 0 shows as 12 with Am, hour 12 stays 12
        /// with Pm, and hour 15 becomes 3 with Pm. Minutes are padded to two digits.
        /// </summary>
        public static string GetShortTimeString(this DateTime dateTime)
        {
            var hour = dateTime.Hour == 0 ? 12 : (dateTime.Hour > 12 ? dateTime.Hour - 12 : dateTime.Hour);
            var suffix = dateTime.Hour < 12 ? LocalizedStrings.Am : LocalizedStrings.Pm;

            return string.Format("{0}:{1:00} {2}", hour, dateTime.Minute, suffix);
        }

        /// <summary>
        /// type selects the name table: DayOfWeekFormat.Full, DayOfWeekFormat.Short, or the literal
        /// 2 for the shortest forms. Any other code, or a day value outside the enum, falls through
        /// to an empty string.
        /// </summary>
        public static string GetDayOfWeekString(this DayOfWeek dayOfWeek, int type = DayOfWeekFormat.Full)
        {
            if (type == DayOfWeekFormat.Full)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return LocalizedStrings.Sunday;
                    case DayOfWeek.Monday:
                        return LocalizedStrings.Monday;
                    case DayOfWeek.Tuesday:
                        return LocalizedStrings.Tuesday;
                    case DayOfWeek.Wednesday:
                        return LocalizedStrings.Wednesday;
                    case DayOfWeek.Thursday:
                        return LocalizedStrings.Thursday;
                    case DayOfWeek.Friday:
                        return LocalizedStrings.Friday;
                    case DayOfWeek.Saturday:
                        return LocalizedStrings.Saturday;
                }
            }
            else if (type == DayOfWeekFormat.Short)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return LocalizedStrings.Sun;
                    case DayOfWeek.Monday:
                        return LocalizedStrings.Mon;
                    case DayOfWeek.Tuesday:
                        return LocalizedStrings.Tue;
                    case DayOfWeek.Wednesday:
                        return LocalizedStrings.Wed;
                    case DayOfWeek.Thursday:
                        return LocalizedStrings.Thu;
                    case DayOfWeek.Friday:
                        return LocalizedStrings.Fri;
                    case DayOfWeek.Saturday:
                        return LocalizedStrings.Sat;
                }
            }
            else if (type == 2)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return LocalizedStrings.Su;
                    case DayOfWeek.Monday:
                        return LocalizedStrings.M;
                    case DayOfWeek.Tuesday:
                        return LocalizedStrings.Tu;
                    case DayOfWeek.Wednesday:
                        return LocalizedStrings.W;
                    case DayOfWeek.Thursday:
                        return LocalizedStrings.Th;
                    case DayOfWeek.Friday:
                        return LocalizedStrings.F;
                    case DayOfWeek.Saturday:
                        return LocalizedStrings.Sa;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// time is a total in minutes, split by integer division. For example, 125 gives "2", the
        /// lowercased plural hour word, "5", and the plural minute word, all joined by spaces. A
        /// count of exactly 1 takes the singular word. Zero or negative input yields an empty
        /// string, because neither part is positive.
        /// </summary>
        public static string GetHoursMinutesString(this int time)
        {
            int hours = time / 60;
            int minutes = time % 60;

            var outputList = new List<string>();

            if (hours > 0)
            {
                outputList.Add(hours.ToString());
                outputList.Add(hours == 1 ? LocalizedStrings.Hour.ToLower() : LocalizedStrings.Hours.ToLower());
            }

            if (minutes > 0)
            {
                outputList.Add(minutes.ToString());
                outputList.Add(minutes == 1 ? LocalizedStrings.Minute.ToLower() : LocalizedStrings.Minutes.ToLower());
            }

            return string.Join(" ", outputList);
        }

        /// <summary>
        /// The double is truncated toward zero, so 90.9 minutes formats like 90, which is 1 hour 30
        /// minutes.
        /// </summary>
        public static string GetHoursMinutesString(this double time)
        {
            return GetHoursMinutesString((int)time);
        }

        public static string GetHoursMinutesString(this short time)
        {
            return GetHoursMinutesString((int)time);
        }

        /// <summary>
        /// Same split as GetHoursMinutesString, but always uses the singular words, even for counts
        /// above 1. For example, 125 gives "2", the singular hour word, "5", and the singular
        /// minute word.
        /// </summary>
        public static string GetHoursMinutesStringSingular(this int time)
        {
            int hours = time / 60;
            int minutes = time % 60;

            var outputList = new List<string>();

            if (hours > 0)
            {
                outputList.Add(hours.ToString());
                outputList.Add(LocalizedStrings.Hour.ToLower());
            }

            if (minutes > 0)
            {
                outputList.Add(minutes.ToString());
                outputList.Add(LocalizedStrings.Minute.ToLower());
            }

            return string.Join(" ", outputList);
        }

        public static string GetHoursMinutesStringSingular(this short time)
        {
            return GetHoursMinutesStringSingular((int)time);
        }
    }
}
