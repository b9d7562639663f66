using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using View = Android.Views.View;

namespace VelraNia.Mobile.Droid.Features.Login
{
	/// <summary>
	/// Signs in with e-mail and password, and sends the link to change a forgotten password.
	/// </summary>
	public class LoginPasswordFragment
		: LoginBaseFragment
		, View.IOnClickListener
	{
		[Inject]
		IAuthenticator _authenticator { get; set; }

		[Inject]
		IAuthApi _authApi { get; set; }

		[Inject]
		IReportingService _reportingService { get; set; }

		private EditText _email;
		private EditText _password;

		public static LoginPasswordFragment CreateInstance()
		{
			return new LoginPasswordFragment
			{
				Arguments = new Bundle()
			};
		}

		#region Android Lifecycle

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Injection happens here so the services are set before SignIn or SendPasswordLink
			// run.
			ServiceInjector.InjectProperties(this);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_login_password, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_email = view.FindViewById<EditText>(Resource.Id.login_email);
			_password = view.FindViewById<EditText>(Resource.Id.login_password);

			view.FindViewById(Resource.Id.login_sign_in_btn).SetOnClickListener(this);
			view.FindViewById(Resource.Id.login_forgot_password).SetOnClickListener(this);
		}

		#endregion

		#region View.IOnClickListener

		void View.IOnClickListener.OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.login_sign_in_btn:
					SignIn();
					break;

				case Resource.Id.login_forgot_password:
					SendPasswordLink();
					break;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Only the e-mail is trimmed and checked. The password is passed as typed, empty included.
		/// If the fragment has left its LoginActivity by the time sign-in succeeds, OnSignedIn is
		/// not called.
		/// </summary>
		private async void SignIn()
		{
			var email = _email.Text?.Trim();
			if (string.IsNullOrEmpty(email))
			{
				ShowMessage(LocalizedStrings.EnterValidEmail);
				return;
			}

			ShowProgress(Resource.String.login_signing_in);
			var (success, errorMessage, _) = await _authenticator.SignInViaEmail(email, _password.Text);
			HideProgress();

			if (success)
			{
				LoginActivity?.OnSignedIn();
			}
			else
			{
				ShowError(errorMessage);
			}
		}

		/// <summary>
		/// Any exception from the request is caught, reported and shown as the generic error. Both
		/// paths hide the progress dialog before showing their message.
		/// </summary>
		private async void SendPasswordLink()
		{
			var email = _email.Text?.Trim();
			if (string.IsNullOrEmpty(email))
			{
				ShowMessage(LocalizedStrings.EnterValidEmail);
				return;
			}

			ShowProgress(Resource.String.login_sending);
			try
			{
				await _authApi.GetPasswordChangeLoginLink(email);
				// Reported only once the request has returned without throwing.
				_reportingService.Event(ReportingEvents.ResetPasswordWorkFlow);
				HideProgress();
				ShowMessage(GetString(Resource.String.login_password_link_sent));
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e, "LoginPasswordFragment.SendPasswordLink");
				HideProgress();
				ShowError(LocalizedStrings.SorryButAnErrorHasOccurred);
			}
		}

		#endregion
	}
}
