/*
 * Turns a past DateTime into a compact age measured against DateTime.Now: minutes under an hour,
 * hours under a day, days under a week, then weeks plus leftover days. A whole day or more in the
 * future gives an empty string.
 */
using System;

namespace VelraNia.Locale {

    public static class CSDateElapsedFormat {

        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;

        public static string GetPrettyElapsedTime(this DateTime d) {
            var ts = DateTime.Now.Subtract(d);
            var days = (int) ts.TotalDays;

            var secs = (int) ts.TotalSeconds;
            if (days < 0) {
                return string.Empty;
            }

            if (days == 0) {
                // Anything under two minutes, including zero, reads as '1m'.
                if (secs < 2 * MINUTE)
                    return "1m";
                if (secs < HOUR)
                    return string.Format("{0}m", Math.Floor((double) secs / MINUTE));
                if (secs < 2 * HOUR)
                    return "1h";
                if (secs < DAY)
                    return string.Format("{0}h", Math.Floor((double) secs / HOUR));
            }

            if (days < 7)
                return $"{days}d";

            // For example, 17 days gives weeks 2, wDays 14 and otherDays 3, so the result is '2w
            // 3d'.
            double weeks = Math.Floor(days / 7d);
            int wDays = (int) weeks * 7;
            int otherDays = days - wDays;
            return $"{weeks}w {otherDays}d";
        }

    }

}
