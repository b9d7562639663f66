/*
 * Formats a byte count as bytes, KB, MB or GB using binary multiples of 1024, rounding scaled
 * values to two decimals. The int overload widens to double and reuses the double version.
 */
using System;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class FileSizeExtension
    {
        public static string GetSizeString(this int sizeBytes)
        {
            return GetSizeString((double)sizeBytes);
        }

        public static string GetSizeString(this double sizeBytes)
        {
            var K_SIZE = 1024;
            var M_SCALE = K_SIZE * K_SIZE;
            var G_SCALE = M_SCALE * K_SIZE;

            // Thresholds are tested smallest first. For example, 1536 gives 1.5 KB, and 1023 gives
            // 1023 bytes unrounded. Negative counts also land in the bytes branch.
            if (sizeBytes < K_SIZE) // less than 1KB
            {
                return string.Format("{0} {1}", sizeBytes, LocalizedStrings.Bytes);
            }
            else if (sizeBytes < M_SCALE) // less than 1MB
            {
                return string.Format("{0} {1}", Math.Round(sizeBytes / K_SIZE, 2), LocalizedStrings.Kb);
            }
            else if (sizeBytes < G_SCALE) // less than 1GB
            {
                return string.Format("{0} {1}", Math.Round(sizeBytes / M_SCALE, 2), LocalizedStrings.Mb);
            }
            else
            {
                return string.Format("{0} {1}", Math.Round(sizeBytes / G_SCALE, 2), LocalizedStrings.Gb);
            }
        }
    }
}
