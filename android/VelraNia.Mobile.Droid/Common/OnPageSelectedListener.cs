/*
 * Adapts a delegate to the ViewPager page change callbacks, passing on only the index of the
 * selected page.
 */
using AndroidX.ViewPager.Widget;
using Java.Lang;
using System;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnPageSelectedListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private readonly Action<int> _onPageSelected;

        public OnPageSelectedListener(Action<int> onPageSelected)
        {
            _onPageSelected = onPageSelected;
        }

        /// <summary>
        /// Required by the interface; scroll progress and scroll state changes are ignored.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageSelected(int position)
        {
            _onPageSelected?.Invoke(position);
        }
    }
}
