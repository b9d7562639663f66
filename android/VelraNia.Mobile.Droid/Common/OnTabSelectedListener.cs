using System;
using Action = System.Action;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Forwards Material TabLayout events to one delegate, which is called only when a tab becomes
    /// selected.
    /// </summary>
    public class OnTabSelectedListener : Java.Lang.Object, Google.Android.Material.Tabs.TabLayout.IOnTabSelectedListener
    {
        readonly Action<Google.Android.Material.Tabs.TabLayout.Tab> _onTabSelectedAction;

        public OnTabSelectedListener(Action<Google.Android.Material.Tabs.TabLayout.Tab> onTabSelectedAction)
        {
            _onTabSelectedAction = onTabSelectedAction;
        }

        /// <summary>
        /// Tapping the tab that is already selected does nothing.
        /// </summary>
        public void OnTabReselected(Google.Android.Material.Tabs.TabLayout.Tab tab)
        {
        }

        public void OnTabSelected(Google.Android.Material.Tabs.TabLayout.Tab tab)
        {
            // The delegate is called without a null check.
            _onTabSelectedAction(tab);
        }

        /// <summary>
        /// Leaving a tab is ignored. The newly selected tab is reported through OnTabSelected.
        /// </summary>
        public void OnTabUnselected(Google.Android.Material.Tabs.TabLayout.Tab tab)
        {
        }
    }
}
