namespace VelraNia.Locale.DateTimeLocale {
    public enum CSDateTimeFormat {
        MDY,
        DMY,
        YMD,
        mmddyyyy = MDY
    }

}
