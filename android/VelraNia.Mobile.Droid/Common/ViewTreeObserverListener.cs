/*
 * Lets a plain delegate serve as Android's global layout listener, running it on each
 * OnGlobalLayout callback.
 */
using Android.Views;
using System;

namespace VelraNia.Mobile.Droid.Common
{
    public class ViewTreeObserverListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private readonly Action _action;

        public ViewTreeObserverListener(Action action)
        {
            _action = action;
        }

        public void OnGlobalLayout()
        {
            // If the action is null, the callback does nothing.
            _action?.Invoke();
        }
    }
}
