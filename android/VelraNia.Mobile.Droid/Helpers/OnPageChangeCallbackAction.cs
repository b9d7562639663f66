/*
 * Adapts a delegate to ViewPager2's page-change callback. After the base handler runs, the action
 * receives the zero-based position of each newly selected page.
 */
using System;
using AndroidX.ViewPager2.Widget;

namespace VelraNia.Mobile.Droid.Helpers
{
    public class OnPageChangeCallbackAction : ViewPager2.OnPageChangeCallback
    {
        private readonly Action<int> _action;

        public OnPageChangeCallbackAction(Action<int> action)
        {
            _action = action;
        }

        public override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);
            _action.Invoke(position);
        }
    }
}
