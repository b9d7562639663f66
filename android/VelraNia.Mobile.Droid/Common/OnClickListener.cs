/*
 * Wraps a delegate as an Android click listener that passes the clicked view through. The delegate
 * is called without a null check.
 */
using System;
using Android.Views;
using Java.Lang;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        readonly Action<View> _action;

        public OnClickListener(Action<View> action)
        {
            _action = action;
        }

        public void OnClick(View v)
        {
            _action(v);
        }
    }
}
