/*
 * Starts turn-by-turn navigation using a google.navigation URI whose query is the parameters'
 * string form. Setting the package means only Google Maps can handle the intent.
 */
using VelraNia.Mobile.Interfaces;
using Plugin.CurrentActivity;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class NavigationService : INavigationService
    {
        public void OpenNavigation(NavigationParameters paramz)
        {
            var parameters = paramz.ToString();
            var uri = global::Android.Net.Uri.Parse("google.navigation:q=" + parameters);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            intent.SetPackage("com.google.android.apps.maps");
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
