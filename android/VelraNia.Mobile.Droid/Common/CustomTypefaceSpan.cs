using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    ///     Draws the spanned text in the given typeface.
    /// </summary>
    public class CustomTypefaceSpan : MetricAffectingSpan
    {
        public CustomTypefaceSpan(Typeface typeface)
        {
            Typeface = typeface;
        }

        public Typeface Typeface { get; }

        public override void UpdateDrawState(TextPaint tp)
        {
            tp.SetTypeface(Typeface);
        }

        /// <summary>
        /// The typeface is set for both measuring and drawing, so text is laid out with the same
        /// metrics it is drawn with.
        /// </summary>
        public override void UpdateMeasureState(TextPaint tp)
        {
            tp.SetTypeface(Typeface);
        }
    }
}
