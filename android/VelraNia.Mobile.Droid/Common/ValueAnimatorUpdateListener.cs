using System;
using Android.Animation;
using Object = Java.Lang.Object;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Forwards every animation frame to the delegate; a null delegate makes it a no-op.
    /// </summary>
    public class ValueAnimatorUpdateListener : Object, ValueAnimator.IAnimatorUpdateListener
    {
        private readonly Action<ValueAnimator> _onAnimationUpdate;

        public ValueAnimatorUpdateListener(Action<ValueAnimator> onAnimationUpdate)
        {
            _onAnimationUpdate = onAnimationUpdate;
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            _onAnimationUpdate?.Invoke(animation);
        }
    }
}
