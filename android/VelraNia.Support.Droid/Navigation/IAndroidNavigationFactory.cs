/*
 * Supplies an IActivityNavigation through a single method.
 */
namespace VelraNia.Support.Droid.Navigation
{
	public interface IAndroidNavigationFactory
	{
		IActivityNavigation GetNavigation();
	}
}
