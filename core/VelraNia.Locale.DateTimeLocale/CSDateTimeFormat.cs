/*
 * Date-part orderings; Short and mmddyyyy are aliases equal to MDY.
 */
namespace VelraNia.Locale.DateTimeLocale {
    public enum CSDateTimeFormat {
        MDY,
        DMY,
        YMD,
        Short = MDY,
        mmddyyyy = MDY
    }

}
