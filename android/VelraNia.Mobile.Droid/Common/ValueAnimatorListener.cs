using System;
using Android.Animation;
using Object = Java.Lang.Object;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Adapts delegates to Animator.IAnimatorListener, forwarding only start and end; cancel and
    /// repeat are ignored. Either delegate may be null.
    /// </summary>
    public class ValueAnimatorListener : Object, Animator.IAnimatorListener
    {
        private readonly Action<Animator> _onAnimationStart;
        private readonly Action<Animator> _onAnimationEnd;

        public ValueAnimatorListener(Action<Animator> onAnimationStart, Action<Animator> onAnimationEnd)
        {
            _onAnimationStart = onAnimationStart;
            _onAnimationEnd = onAnimationEnd;
        }

        public void OnAnimationCancel(Animator animation)
        {
        }

        public void OnAnimationEnd(Animator animation)
        {
            _onAnimationEnd?.Invoke(animation);
        }

        public void OnAnimationRepeat(Animator animation)
        {
        }

        public void OnAnimationStart(Animator animation)
        {
            _onAnimationStart?.Invoke(animation);
        }
    }
}
