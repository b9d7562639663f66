using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Extensions
{
    public static class ValueExtensions
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static DateTime WithoutMilliSeconds(this DateTime value)
        {
            // This truncates rather than rounds, so 12:00:00.999 becomes 12:00:00. Kind is kept.
            return new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerSecond), value.Kind);
        }

        public static DateTime? WithoutMilliSeconds(this DateTime? value)
        {
            return value?.WithoutMilliSeconds();
        }

        public static TimeSpan RoundTo(this TimeSpan value, int minutes)
        {
            var step = TimeSpan.FromMinutes(minutes).Ticks;
            // Rounds to the nearest multiple of minutes, which must be above zero. Exact halves go
            // to the even multiple: 7m30s with 15 gives 0, and 22m30s gives 30m.
            return new TimeSpan((long)Math.Round((double)value.Ticks / step) * step);
        }

        public static void ReleaseSafe(this SemaphoreSlim semaphore)
        {
            try
            {
                // A null semaphore is ignored, and releasing past the maximum count is swallowed.
                semaphore?.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }

        public static void Ignore(this Task task)
        {
            // Reading t.Exception on a fault marks it observed, so it is not reported as
            // unobserved.
            task?.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static decimal? ToNullableDecimal(this string value)
        {
            // Parsing uses the current culture's separators, so "1,5" means 1.5 only where comma
            // is the decimal mark. Null or invalid input gives null.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out var result) ? result : (decimal?)null;
        }

        public static string ToUpperFirst(this string value)
        {
            // Only the first character changes, using the current culture. Null and "" come back
            // unchanged.
            return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);
        }

        public static bool IsLongerThan(this string value, int length)
        {
            return value != null && value.Length > length;
        }

        public static bool IsValidEmail(this string value)
        {
            return !string.IsNullOrWhiteSpace(value) && EmailRegex.IsMatch(value);
        }

        public static string GetValidEmail(this string value)
        {
            // Invalid input gives an empty string, never null.
            return value.IsValidEmail() ? value : string.Empty;
        }
    }
}
