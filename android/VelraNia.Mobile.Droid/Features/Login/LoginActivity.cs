using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.Login
{
	/// <summary>
	/// The login: the options (sign-in link, password, new account) and their steps. Finishes with
	/// <see cref="Result.Ok"/> once the user is signed in and the first sync is done.
	/// </summary>
	[Activity(Label = "LoginActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/VelraNiaTheme", WindowSoftInputMode = SoftInput.AdjustResize)]
	public class LoginActivity
		: AppCompatActivity
		, LoginOptionsFragment.IOptionSelectedListener
	{
		/// <summary>
		/// Intent extra keys set by the CreateIntent overloads and read in OnCreate.
		/// </summary>
		private const string ExpiredKey = "login_expired";
		private const string TokenKey = "login_token";

		[Inject]
		IAuthenticator _authenticator { get; set; }

		[Inject]
		IReportingService _reportingService { get; set; }

		[Inject]
		Domain.Configuration _configuration { get; set; }

		public static Intent CreateIntent(Context context, bool expired)
		{
			var intent = new Intent(context, typeof(LoginActivity));
			intent.PutExtra(ExpiredKey, expired);
			return intent;
		}

		public static Intent CreateIntent(Context context, string token)
		{
			var intent = new Intent(context, typeof(LoginActivity));
			intent.PutExtra(TokenKey, token);
			return intent;
		}

		#region Android Lifecycle

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Must run before _reportingService is used on the next lines.
			this.InjectProperties();

			SetContentView(Resource.Layout.activity_login);
			_reportingService.Event(ReportingEvents.LoginActivity);

			// The options fragment is added only on first creation. After recreation the fragment
			// manager restores the existing one.
			if (savedInstanceState == null)
			{
				var options = LoginOptionsFragment.CreateInstance();
				options.SetOptionSelectedListener(this);
				SupportFragmentManager.BeginTransaction()
					.Replace(Resource.Id.login_fragment_container, options)
					.Commit();
			}

			if (Intent.GetBooleanExtra(ExpiredKey, false))
			{
				Dialogs.SimpleAlert(this, null, LocalizedStrings.YourLoginHasExpiredOrChanged).Show();
			}

			var token = Intent.GetStringExtra(TokenKey);
			// A missing or empty token skips sign-in and leaves the options showing.
			if (!string.IsNullOrEmpty(token))
			{
				SignInViaToken(token);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Called by the login steps once sign-in succeeds. Result.Ok tells the caller that login
		/// finished.
		/// </summary>
		public void OnSignedIn()
		{
			SetResult(Result.Ok);
			Finish();
		}

		#endregion

		#region LoginOptionsFragment.IOptionSelectedListener

		void LoginOptionsFragment.IOptionSelectedListener.OnOptionSelected(int option)
		{
			switch (option)
			{
				case LoginOptionsFragment.OptionLink:
					ShowStep(LoginLinkFragment.CreateInstance());
					break;

				case LoginOptionsFragment.OptionPassword:
					ShowStep(LoginPasswordFragment.CreateInstance());
					break;

				case LoginOptionsFragment.OptionNewAccount:
					_reportingService.Event(ReportingEvents.LoginSignUp);
					// Sign-up happens outside the app at the configured link. This activity stays
					// open underneath.
					StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(_configuration.SignupLink)));
					break;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Added to the back stack, so Back returns from a step to the options.
		/// </summary>
		private void ShowStep(LoginBaseFragment fragment)
		{
			SupportFragmentManager.BeginTransaction()
				.Replace(Resource.Id.login_fragment_container, fragment)
				.AddToBackStack(null)
				.Commit();
		}

		/// <summary>
		/// The progress dialog is dismissed before the result is shown. On failure the
		/// authenticator's message is shown and the activity stays open.
		/// </summary>
		private async void SignInViaToken(string token)
		{
			var progress = Dialogs.IndeterminateProgress(this, GetString(Resource.String.login_signing_in));
			progress.Show();
			var (success, errorMessage, _) = await _authenticator.SignInViaToken(token);
			progress.Dismiss();

			if (success)
			{
				OnSignedIn();
			}
			else
			{
				Dialogs.ErrorAlert(this, errorMessage).Show();
			}
		}

		#endregion
	}
}
