/*
 * Adapts a C# delegate to Android's focus change listener, forwarding the view and whether it
 * gained or lost focus.
 */
using Android.Views;
using System;

namespace VelraNia.Support.Droid.Common
{
    public class OnFocusChangeListener : Java.Lang.Object, View.IOnFocusChangeListener
    {
        readonly Action<View, bool> _action;

        public OnFocusChangeListener(Action<View, bool> action)
        {
            _action = action;
        }

        public void OnFocusChange(View v, bool hasFocus)
        {
            _action(v, hasFocus);
        }
    }
}
