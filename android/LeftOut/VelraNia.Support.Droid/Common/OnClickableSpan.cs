/*
 * Makes a range of text clickable by passing the widget that was clicked to a caller-supplied
 * action.
 */
using System;

namespace VelraNia.Support.Droid.Common
{
    public class OnClickableSpan : Android.Text.Style.ClickableSpan
    {
        readonly Action<Android.Views.View> _action;

        public OnClickableSpan(Action<Android.Views.View> action)
        {
            _action = action;
        }
        public override void OnClick(Android.Views.View v)
        {
            _action(v);
        }
    }
}
