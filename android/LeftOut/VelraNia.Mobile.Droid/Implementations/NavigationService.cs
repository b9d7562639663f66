/*
 * Starts turn-by-turn navigation in Google Maps to the destination given by the parameters' string
 * form.
 */
using Android.Content;
using Android.Net;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Interfaces;
using Plugin.CurrentActivity;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class NavigationService : INavigationService
    {
        public void OpenNavigation(NavigationParameters paramz)
        {
            var sourceAddress = paramz.ToString();
            // The q value is NavigationParameters.ToString() used as is. SetPackage then limits
            // the intent to the Maps app, which must be installed for StartActivity to find a
            // handler.
            var navigationIntentData = Uri.Parse("google.navigation:q=" + sourceAddress);
            var navigationIntent = new Intent(Intent.ActionView, navigationIntentData);
            navigationIntent.SetPackage("com.google.android.apps.maps");

            CrossCurrentActivity.Current.Activity.StartActivity(navigationIntent);
        }
    }
}
