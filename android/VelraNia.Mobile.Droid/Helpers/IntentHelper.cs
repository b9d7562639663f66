/*
 * Reads parcelable and serializable extras from an Intent the same way on every API level. From
 * API 33 both methods call the typed overloads that take the expected class. On older versions
 * they call the untyped overloads and clazz goes unused. A null intent or clazz still throws
 * ArgumentNullException on every version.
 */
using System;
using Android.Content;
using Android.OS;
using Java.Lang;

namespace VelraNia.Mobile.Droid.Helpers
{
    public static class IntentHelper
    {
        public static Java.Lang.Object GetParcelableExtraCompat(this Intent intent, string name, Class clazz)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            if (clazz == null)
            {
                throw new ArgumentNullException(nameof(clazz));
            }

            // The class-typed GetParcelableExtra overload exists only from API 33 (Tiramisu).
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                return intent.GetParcelableExtra(name, clazz);
            }
            else
            {
                return intent.GetParcelableExtra(name);
            }
        }

        public static Java.Lang.Object GetSerializableExtraCompat(this Intent intent, string name, Class clazz)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            if (clazz == null)
            {
                throw new ArgumentNullException(nameof(clazz));
            }

            if ((int)Build.VERSION.SdkInt >= 33)
            {
                return intent.GetSerializableExtra(name, clazz);
            }
            else
            {
                // The untyped getter returns an ISerializable, so it is cast to match the
                // Java.Lang.Object return type.
                return (Java.Lang.Object)intent.GetSerializableExtra(name);
            }
        }
    }
}
