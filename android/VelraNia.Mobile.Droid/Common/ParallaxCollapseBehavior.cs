/*
 * CoordinatorLayout behaviour that moves its view along with a bottom sheet. It depends on any
 * sibling whose behaviour is BottomSheetBehavior, and when that sheet moves it shifts the view by
 * half the gap between the sheet's top and the parent's bottom, so the view moves more slowly than
 * the sheet.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.BottomSheet;

namespace VelraNia.Mobile.Droid.Common
{
    public class ParallaxCollapseBehavior : CoordinatorLayout.Behavior
    {
        public ParallaxCollapseBehavior() { }

        public ParallaxCollapseBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            return IsBottomSheet(dependency);
        }

        public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            if (IsBottomSheet(dependency))
            {
                var behaviour = (BottomSheetBehavior)((CoordinatorLayout.LayoutParams)dependency.LayoutParameters).Behavior;
                var peekHeight = behaviour.PeekHeight;
                // A negative peek height, such as the library's automatic setting, falls back to
                // nine sixteenths of the parent height. Example: parent 1600, peek 400, sheet top
                // 1200: since 1200 ≥ 400, TranslationY = (1200 − 1600) / 2 = −200, and returning
                // true tells the layout the view changed.
                var dY = peekHeight >= 0 ? peekHeight : (int)(parent.Height * (1.0 / 16.0) * 9);
                if (dependency.Top >= dY)
                {
                    var translationY = (dependency.Top - parent.Height) / 2f;
                    var view = (View)child;
                    view.TranslationY = translationY;
                    return true;
                }
            }
            return false;
        }

        private bool IsBottomSheet(View view)
        {
            return view.LayoutParameters is CoordinatorLayout.LayoutParams lp && lp.Behavior is BottomSheetBehavior;
        }
    }
}
