/*
 * Shows three login choices as buttons and reports the one picked to a listener as an integer
 * code. OnViewCreated makes the fragment itself the click handler for all three buttons. OnClick
 * maps the clicked view's id to OptionLink, OptionPassword or OptionNewAccount and passes that
 * code on. The listener is held weakly, so clicks before SetOptionSelectedListener, or after the
 * listener is collected, do nothing.
 */
using System;
using Android;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using View = Android.Views.View;
using AndroidX.Core.Content;

namespace VelraNia.Mobile.Droid.Features.Login
{
	public class LoginOptionsFragment
		: LoginBaseFragment
		, View.IOnClickListener
	{
		/// <summary>
		/// These values are what IOptionSelectedListener.OnOptionSelected receives for each button.
		/// </summary>
		public const int OptionLink = 0;
		public const int OptionPassword = 1;
		public const int OptionNewAccount = 2;

		private AppCompatButton _linkBtn;
		private AppCompatButton _passwordBtn;
		private AppCompatButton _newAccountBtn;
		private WeakReference<IOptionSelectedListener> _listener;

		/// <summary>
		/// The fragment gets an empty arguments bundle; it reads nothing from it.
		/// </summary>
		public static LoginOptionsFragment CreateInstance()
		{
			var args = new Bundle();
			var fragment = new LoginOptionsFragment()
			{
				Arguments = args
			};

			return fragment;
		}

		#region Android Lifecycle

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_login_options, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_linkBtn = view.FindViewById<AppCompatButton>(Resource.Id.loginEmailBtn);
			_passwordBtn = view.FindViewById<AppCompatButton>(Resource.Id.loginPasswordBtn);
			_newAccountBtn = view.FindViewById<AppCompatButton>(Resource.Id.loginNewAccountBtn);

			// Click handlers are attached to views looked up again by the same ids as the fields
			// above.
			view.FindViewById(Resource.Id.loginEmailBtn).SetOnClickListener(this);
			view.FindViewById(Resource.Id.loginPasswordBtn).SetOnClickListener(this);
			view.FindViewById(Resource.Id.loginNewAccountBtn).SetOnClickListener(this);
		}
		
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// The first call creates the weak reference, and later calls retarget it. Passing null
		/// means later clicks reach no one.
		/// </summary>
		public void SetOptionSelectedListener(IOptionSelectedListener listener)
		{
			if (_listener == null)
			{
				_listener = new WeakReference<IOptionSelectedListener>(listener);
				return;
			}
			
			_listener.SetTarget(listener);
		}

		#endregion

		#region View.IOnClickListener

		void View.IOnClickListener.OnClick(View v)
		{
			// Ids other than the three buttons fall through and are ignored.
			switch (v.Id)
			{
				case Resource.Id.loginEmailBtn:
					OnOptionSelected(OptionLink);
					break;
				
				case Resource.Id.loginPasswordBtn:
					OnOptionSelected(OptionPassword);
					break;
				
				case Resource.Id.loginNewAccountBtn:
					OnOptionSelected(OptionNewAccount);
					break;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// TryGetTarget fails when no listener is set or it has been collected, and the click is
		/// then dropped.
		/// </summary>
		private void OnOptionSelected(int option)
		{
			if (_listener != null && _listener.TryGetTarget(out var listener))
			{
				listener.OnOptionSelected(option);
			}
		}

		#endregion

		public interface IOptionSelectedListener
		{
			void OnOptionSelected(int option);
		}
	}
}
