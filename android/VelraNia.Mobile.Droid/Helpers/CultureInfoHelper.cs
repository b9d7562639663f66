/*
 * Turns the primary locale of an Android Configuration into a .NET-style culture name, and returns
 * an empty string when the configuration or locale is missing. Below API 24 it reads the single
 * Locale property. Otherwise, or when that is null, it takes the first entry of Locales.
 */
using Android.Content.Res;
using Android.OS;
using Java.Util;

namespace VelraNia.Mobile.Droid.Helpers
{
    public static class CultureInfoHelper
    {
        public static string GetConfigurationCultureInfo(Configuration configuration)
        {
            Java.Util.Locale locale = null;

            if (configuration != null)
            {
                if ((int)Build.VERSION.SdkInt < 24 && configuration.Locale != null) locale = configuration.Locale;
                else if (configuration.Locales != null)
                {
                    var localeListing = configuration.Locales;

                    if (localeListing != null && !localeListing.IsEmpty) locale = localeListing.Get(0);
                }
            }

            if (locale != null)
            {
                // Java joins the parts of a locale with underscores, so "en_US" becomes "en-US".
                var cultureInfo = locale.ToString().Replace('_', '-');

                return cultureInfo;
            }

            return string.Empty;
        }
    }
}
