/*
 * Hides a floating action button while content scrolls down and shows it again when content
 * scrolls up. It accepts vertical nested scrolls from its CoordinatorLayout and then checks the
 * consumed and unconsumed vertical distances on each step.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.FloatingActionButton;

namespace VelraNia.Mobile.Droid.Common
{
    public class ScrollAwareFabBehavior : CoordinatorLayout.Behavior
    {
        public ScrollAwareFabBehavior() { }

        public ScrollAwareFabBehavior(Context context, IAttributeSet attrs)
        {
            
        }

        public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int axes, int type)
        {
            return axes == (int)ScrollAxis.Vertical || base.OnStartNestedScroll(coordinatorLayout, child, directTargetChild, target, axes, type);
        }

        public override void OnNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int type, int[] consumed)
        {
            base.OnNestedScroll(coordinatorLayout, child, target, dxConsumed, dyConsumed, dxUnconsumed, dyUnconsumed, type, consumed);
            // The view this behaviour is attached to has to be a FloatingActionButton.
            var fab = child.JavaCast<FloatingActionButton>();
            // A positive value in either distance counts as scrolling down; returning after a hide
            // skips the show check for the same step.
            if (dyUnconsumed > 0 || dyConsumed > 0)
            {
                if (fab.IsShown)
                {
                    fab.Hide(new HideListener());
                    return;
                }
            }

            if (dyUnconsumed < 0 || dyConsumed < 0)
            {
                if (!fab.IsShown)
                {
                    fab.Show();
                }
            }
        }

        private class HideListener : FloatingActionButton.OnVisibilityChangedListener
        {
            /// <summary>
            /// CoordinatorLayout skips GONE children when it hands out nested scrolls, so leaving
            /// the hidden button INVISIBLE lets later upward scrolls reach this behaviour and show
            /// it again.
            /// </summary>
            public override void OnHidden(FloatingActionButton fab)
            {
                base.OnHidden(fab);
                fab.Visibility = ViewStates.Invisible;
            }
        }
    }
}
