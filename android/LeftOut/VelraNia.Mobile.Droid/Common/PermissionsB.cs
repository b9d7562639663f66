/*
 * Declares the MustUseEmployee enum with four explicitly numbered values, zero to three.
 */
using Android.Content;

namespace VelraNia.Mobile.Droid.Common
{
    public enum MustUseEmployee
    {
        NA = 0,

        ONLY_USER = 1,

        NOT_USER = 2,

        ALL = 3,
    }
}
