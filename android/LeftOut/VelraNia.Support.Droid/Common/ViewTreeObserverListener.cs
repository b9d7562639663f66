/*
 * Runs a caller-supplied action on each global layout pass of a view tree; a null action makes the
 * callback do nothing.
 */
using Android.Views;
using Java.Lang;
using System;

namespace VelraNia.Support.Droid.Common
{
    public class ViewTreeObserverListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        readonly Action _action;

        public ViewTreeObserverListener(Action action)
        {
            _action = action;
        }

        public void OnGlobalLayout()
        {
            _action?.Invoke();
        }
    }
}
