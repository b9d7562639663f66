using Android.App;
using Android.Content;
using Android.OS;

namespace VelraNia.Mobile.Droid.Features.Login
{
	/// <summary>
	/// Takes the e-mailed sign-in link, an address under the app's site ending in the link's token
	/// ("/signin/{token}"), and hands the token to <see cref="MainActivity"/>, which signs in with it.
	/// </summary>
	[Activity(Label = "LinkLoginActivity", Exported = true)]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "http", DataHost = "127.0.0.1", DataPort = "5080", DataPathPrefix = "/signin/")]
	public class LinkLoginActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// LastPathSegment is the token from "/signin/{token}". Finish drops this activity so
			// Back does not return to it.
			StartActivity(MainActivity.CreateIntentForLinkLogin(this, Intent.Data.LastPathSegment));
			Finish();
		}
	}
}
