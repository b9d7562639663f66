/*
 * Adapts three optional delegates into an Android view-animation listener, so start, repeat and
 * end can be handled with lambdas. Deriving from Java.Lang.Object lets the instance be handed to
 * Java, and a null delegate makes its event a no-op.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Java.Util;
using Attribute = System.Attribute;
using Object = Java.Lang.Object;

namespace VelraNia.Mobile.Droid.Common
{
    public class AnimationListenerAction : Object, Animation.IAnimationListener
    {
        private readonly Action<Animation> _onAnimationStart;
        private readonly Action<Animation> _onAnimationRepeat;
        private readonly Action<Animation> _onAnimationEnd;

        public AnimationListenerAction(Action<Animation> onAnimationStart, Action<Animation> onAnimationRepeat, Action<Animation> onAnimationEnd)
        {
            _onAnimationStart = onAnimationStart;
            _onAnimationRepeat = onAnimationRepeat;
            _onAnimationEnd = onAnimationEnd;
        }

        public void OnAnimationEnd(Animation animation)
        {
            _onAnimationEnd?.Invoke(animation);
        }

        public void OnAnimationRepeat(Animation animation)
        {
            _onAnimationRepeat?.Invoke(animation);
        }

        public void OnAnimationStart(Animation animation)
        {
            _onAnimationStart?.Invoke(animation);
        }
    }
}
