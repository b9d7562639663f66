/*
 * Adapts the Intercom Android SDK to IChatLauncher. The constructor initializes Intercom with the
 * configured key and app id, hides in-app messages, and registers this object for unread-count
 * updates. Those counts flow into a BehaviorSubject exposed as UnreadMessageCount. SetUser logs
 * out and then registers an authenticated user with company details. If no Application was
 * available at construction, SetUser does nothing and OpenChatInterface throws.
 */
using Android.App;
using Android.Content;
using Android.OS;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Support;
using VelraNia.Mobile.Services.Native;
using System;
using System.Reactive.Subjects;
using Serilog;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Extensions;
using Java.Lang;

using Object = Java.Lang.Object;
using Xamarin.Android.Intercom;

namespace VelraNia.Mobile.Droid.Services.Support
{
	public class ChatLauncher : Object, IChatLauncher, IUnreadConversationCountListener, IDisposable
	{
		/// <summary>
		/// False only when no Application was available, in which case Intercom was never
		/// initialized.
		/// </summary>
		private readonly bool _isInit;
		/// <summary>
		/// New subscribers get the latest count right away, and 0 before Intercom reports any.
		/// </summary>
		private readonly BehaviorSubject<int> _unreadMessageSubject = new BehaviorSubject<int>(0);

		public ChatLauncher(
			Domain.Configuration config,
			PlatformInfo platform,
			Func<Application> getApplication,
			ILogger logger)
		{
			var key = config.Support.Intercom.ApiKey;
			var appId = config.Support.Intercom.AppId;

			var application = getApplication.Invoke();
			if (application == null)
			{
				logger.Warning("Application is not available for intercom initialization!");
				_isInit = false;
				return;
			}
			
			Intercom.Initialize(application, key, appId);
			var icmClient = Intercom.Client();
			icmClient.SetInAppMessageVisibility(Intercom.Visibility.Gone);
			icmClient.AddUnreadConversationCountListener(this);
			_isInit = true;
		}

		#region IChatLauncher

		IObservable<int> IChatLauncher.UnreadMessageCount => _unreadMessageSubject;

		void IChatLauncher.SetUser(User user)
		{
			if (!_isInit) return;

			var intercom = Intercom.Client();
			// Logout runs for every user, so any user that is not an AuthenticatedUser leaves
			// Intercom logged out.
			intercom.Logout();

			if (user is AuthenticatedUser authUser)
			{
				var company = new Company.Builder()
					.WithCompanyId(authUser.Employee.CompanyId.ToString())
					.WithName(authUser.Employee.CompanyName)
					.Build();
				var attributes = new UserAttributes.Builder()
					.WithCompany(company)
					.WithEmail(authUser.Employee.Email)
					.WithName(authUser.Employee.FullName)
					.Build();
				var registration = new Xamarin.Android.Intercom.Identity.Registration()
					.WithEmail(authUser.Employee.Email);
				// The identity is registered by email first, then name and company attributes are
				// sent for that user.
				intercom.RegisterIdentifiedUser(registration);
				intercom.UpdateUser(attributes);
			}
		}

		void IChatLauncher.OpenChatInterface()
		{
			if (!_isInit)
				throw new InvalidOperationException("Cannot start intercom - not initialized");
			
			Intercom.Client().DisplayMessenger();
		}
		
		#endregion

		#region IUnreadConversationCountListener
		
		/// <summary>
		/// Each count from Intercom is pushed to UnreadMessageCount subscribers and kept as the
		/// value replayed to later ones.
		/// </summary>
		void IUnreadConversationCountListener.OnCountUpdate(int p0)
		{
			_unreadMessageSubject.OnNext(p0);
		}
		
		#endregion
	}
}
