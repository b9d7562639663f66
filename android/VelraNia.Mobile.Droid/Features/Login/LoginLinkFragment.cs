using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI;
using View = Android.Views.View;

namespace VelraNia.Mobile.Droid.Features.Login
{
	/// <summary>
	/// Sends a sign-in link to the e-mail given; the link opens the app with its token (<see cref="LoginActivity.CreateIntent(Android.Content.Context, string)"/>).
	/// </summary>
	public class LoginLinkFragment
		: LoginBaseFragment
		, View.IOnClickListener
	{
		[Inject]
		IAuthenticator _authenticator { get; set; }

		[Inject]
		IReportingService _reportingService { get; set; }

		private EditText _email;

		public static LoginLinkFragment CreateInstance()
		{
			return new LoginLinkFragment
			{
				Arguments = new Bundle()
			};
		}

		#region Android Lifecycle

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Injection happens here so the services are set before any click uses them.
			ServiceInjector.InjectProperties(this);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_login_link, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_email = view.FindViewById<EditText>(Resource.Id.login_link_email);
			view.FindViewById(Resource.Id.login_send_link_btn).SetOnClickListener(this);
		}

		#endregion

		#region View.IOnClickListener

		/// <summary>
		/// Only an empty or whitespace-only address is rejected here; anything else goes to the
		/// authenticator. The progress dialog is hidden before the outcome is shown. LoginMagicLink
		/// is reported only when the send succeeds.
		/// </summary>
		async void View.IOnClickListener.OnClick(View v)
		{
			var email = _email.Text?.Trim();
			if (string.IsNullOrEmpty(email))
			{
				ShowMessage(LocalizedStrings.EnterValidEmail);
				return;
			}

			ShowProgress(Resource.String.login_sending);
			var (success, errorMessage) = await _authenticator.GetLoginLinkViaEmail(email);
			HideProgress();

			if (success)
			{
				_reportingService.Event(ReportingEvents.LoginMagicLink);
				ShowMessage(LocalizedStrings.YourSingInLinkHasBeenSentToEmail);
			}
			else
			{
				ShowError(errorMessage);
			}
		}

		#endregion
	}
}
