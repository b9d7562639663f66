using Android.Graphics;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    ///     Draws the spanned text in the given typeface.
    /// </summary>
    public class CustomTypefaceSpan : Java.Lang.Object
    {
        public CustomTypefaceSpan(Typeface typeface)
        {
            Typeface = typeface;
        }

        public Typeface Typeface { get; }
    }
}
