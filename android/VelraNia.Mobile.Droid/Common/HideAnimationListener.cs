/*
 * Ties a view's visibility to an animation. The hide listener sets the view to Gone or Invisible
 * when the animation ends, and the show listener makes it visible as the animation starts so the
 * animation can be seen. Both hold the view weakly, so they never keep it alive and do nothing
 * once it has been collected.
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
    // Sets the visibility of a view after an animation has finished.
    public class HideAnimationListener : Object, Animation.IAnimationListener
    {
        private readonly WeakReference<View> _parent;
        /// <summary>
        /// True gives Gone, which frees the view's layout space; false gives Invisible, which keeps
        /// it.
        /// </summary>
        private readonly bool _shouldBeGone;

        public HideAnimationListener(View parent, bool shouldBeGone)
        {
            _parent = new WeakReference<View>(parent);
            _shouldBeGone = shouldBeGone;
        }

        void Animation.IAnimationListener.OnAnimationEnd(Animation animation)
        {
            if (_parent.TryGetTarget(out var parent))
            {
                parent.Visibility = _shouldBeGone ? ViewStates.Gone : ViewStates.Invisible;
            }
        }

        void Animation.IAnimationListener.OnAnimationRepeat(Animation animation)
        {
        }

        void Animation.IAnimationListener.OnAnimationStart(Animation animation)
        {
        }
    }

    // Sets the visibility of a view BEFORE an animation has started.
    public class ShowAnimationListener : Object, Animation.IAnimationListener
    {
        private readonly WeakReference<View> _parent;

        public ShowAnimationListener(View parent)
        {
            _parent = new WeakReference<View>(parent);
        }

        void Animation.IAnimationListener.OnAnimationEnd(Animation animation)
        {
        }

        void Animation.IAnimationListener.OnAnimationRepeat(Animation animation)
        {
        }

        void Animation.IAnimationListener.OnAnimationStart(Animation animation)
        {
            // Skipped if the view has already been collected.
            if (_parent.TryGetTarget(out var parent))
            {
                parent.Visibility = ViewStates.Visible;
            }
        }
    }
}
