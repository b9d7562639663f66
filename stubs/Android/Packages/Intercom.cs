// Stand-in for the Xamarin.Android.Intercom package (Android-only, not served here): the Intercom client keeps the
// registered user and its attributes; the messenger is an external screen, shown as an opened external intent.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Xamarin.Android.Intercom
{
	public interface IUnreadConversationCountListener
	{
		void OnCountUpdate(int p0);
	}

	public class Intercom : Java.Lang.Object
	{
		private static Intercom _client;
		private readonly List<IUnreadConversationCountListener> _listeners = new List<IUnreadConversationCountListener>();

		private Intercom(string apiKey, string appId) { ApiKey = apiKey; AppId = appId; }

		public string ApiKey { get; }
		public string AppId { get; }
		public Identity.Registration User { get; private set; }
		public UserAttributes Attributes { get; private set; }
		public Visibility InAppMessageVisibility { get; private set; }
		public int UnreadConversationCount => 0;

		public static void Initialize(Application application, string apiKey, string appId) => _client = new Intercom(apiKey, appId);

		public static Intercom Client() => _client ?? throw new Java.Lang.IllegalStateException("Please call Intercom.initialize() before requesting the client.");

		public void RegisterIdentifiedUser(Identity.Registration registration) => User = registration;
		public void UpdateUser(UserAttributes userAttributes) => Attributes = userAttributes;

		public void Logout()
		{
			User = null;
			Attributes = null;
		}

		public void DisplayMessenger() => AndroidHost.StartActivity(new Intent("intercom.messenger"), null, -1, null);
		public void SetInAppMessageVisibility(Visibility visibility) => InAppMessageVisibility = visibility;

		public void AddUnreadConversationCountListener(IUnreadConversationCountListener listener)
		{
			_listeners.Add(listener);
			listener.OnCountUpdate(UnreadConversationCount);
		}

		public sealed class Visibility : Java.Lang.Object
		{
			private Visibility() { }

			public static Visibility Gone { get; } = new Visibility();
		}
	}

	public class Company : Java.Lang.Object
	{
		public string CompanyId { get; private set; }
		public string Name { get; private set; }

		public class Builder : Java.Lang.Object
		{
			private readonly Company _company = new Company();

			public Builder WithCompanyId(string companyId) { _company.CompanyId = companyId; return this; }
			public Builder WithName(string name) { _company.Name = name; return this; }
			public Company Build() => _company;
		}
	}

	public class UserAttributes : Java.Lang.Object
	{
		public Company Company { get; private set; }
		public string Email { get; private set; }
		public string Name { get; private set; }

		public class Builder : Java.Lang.Object
		{
			private readonly UserAttributes _attributes = new UserAttributes();

			public Builder WithCompany(Company company) { _attributes.Company = company; return this; }
			public Builder WithEmail(string email) { _attributes.Email = email; return this; }
			public Builder WithName(string name) { _attributes.Name = name; return this; }
			public UserAttributes Build() => _attributes;
		}
	}
}

namespace Xamarin.Android.Intercom.Identity
{
	public class Registration : Java.Lang.Object
	{
		public string Email { get; private set; }

		public Registration WithEmail(string email) { Email = email; return this; }
	}
}
