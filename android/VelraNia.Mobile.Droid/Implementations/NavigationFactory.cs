/*
 * Supplies navigation by returning the current foreground activity when it is a MainActivity,
 * otherwise null.
 */
using Android.OS;
using VelraNia.Support.Droid.Navigation;
using Plugin.CurrentActivity;

namespace VelraNia.Mobile.Droid.Implementations
{
	public class NavigationFactory : IAndroidNavigationFactory
	{
		IActivityNavigation IAndroidNavigationFactory.GetNavigation()
		{
			return CrossCurrentActivity.Current.Activity as MainActivity;
		}
	}
}
