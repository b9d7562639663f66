/*
 * Adapts four optional delegates into a property-animator listener so Animator events can be
 * handled with lambdas; any delegate left null makes its event a no-op.
 */
using Android.Animation;
using System;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// A simple listener for Android animations
    /// </summary>
    public class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
    {
        /// <summary>
        /// Fixed at construction; the listener cannot be pointed at other handlers later.
        /// </summary>
        readonly Action<Animator> _onStart;
        readonly Action<Animator> _onRepeat;
        readonly Action<Animator> _onEnd;
        readonly Action<Animator> _onCancel;

        /// <summary>
        /// Initializes a new instance of the listener
        /// </summary>
        /// <param name="onStart"></param>
        /// <param name="onRepeat"></param>
        /// <param name="onEnd"></param>
        /// <param name="onCancel"></param>
        public AnimatorListener(
            Action<Animator> onStart = null,
            Action<Animator> onRepeat = null,
            Action<Animator> onEnd = null,
            Action<Animator> onCancel = null)
        {
            _onStart = onStart;
            _onRepeat = onRepeat;
            _onEnd = onEnd;
            _onCancel = onCancel;
        }

        public void OnAnimationEnd(Animator animation)
        {
            _onEnd?.Invoke(animation);
        }

        public void OnAnimationRepeat(Animator animation)
        {
            _onRepeat?.Invoke(animation);
        }

        public void OnAnimationStart(Animator animation)
        {
            _onStart?.Invoke(animation);
        }

        /// <summary>
        /// A cancelled Animator reports cancel and then end, so _onEnd also runs after a cancel and
        /// must handle both cases.
        /// </summary>
        public void OnAnimationCancel(Animator animation)
        {
            _onCancel?.Invoke(animation);
        }
    }
}
