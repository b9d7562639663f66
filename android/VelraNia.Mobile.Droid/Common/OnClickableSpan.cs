/*
 * Makes a stretch of text clickable by calling the given delegate with the widget that shows it.
 * The delegate is called without a null check.
 */
using System;
using Android.Text.Style;
using Android.Views;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnClickableSpan : ClickableSpan
    {
        private readonly Action<View> _action;

        public OnClickableSpan(Action<View> action)
        {
            _action = action;
        }

        public override void OnClick(View widget)
        {
            _action(widget);
        }
    }
}
