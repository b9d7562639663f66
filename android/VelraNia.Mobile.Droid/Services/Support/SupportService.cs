namespace VelraNia.Mobile.Droid.Services.Support
{
    using System;
    using Android.Content;
    using Android.Net;
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Services.Support;
    using VelraNia.Mobile.UI;

    using Uri = Android.Net.Uri;

    public class SupportService : ISupportService
    {
        private readonly Func<Context> _getContext;

        private readonly string _supportPhone;
        private readonly string _supportEmail;
        private readonly string _supportChat;
        private readonly IChatLauncher _chatLauncher;

        /// <summary>
        /// The chat launcher is optional, so GetChatLauncher returns null when none was given.
        /// </summary>
        public SupportService(Func<Context> getContext, Configuration config, IChatLauncher chatLauncher = null)
        {
            _chatLauncher = chatLauncher;
            _getContext = getContext;
            _supportPhone = config.Support.PhoneNumber;
            _supportEmail = config.Support.Email;
            _supportChat = config.Support.ChatLink;
        }

        bool ISupportService.OpenSupportPhoneCall()
        {
            var intent = new Intent(Intent.ActionDial, Uri.Parse("tel:" + _supportPhone));
            var context = _getContext();
            // ActionDial only opens the dialer with the number filled in. Without a matching app,
            // StartActivity would throw, so false is returned instead.
            if (intent.ResolveActivity(context.PackageManager) == null)
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }

        bool ISupportService.OpenSupportEmail()
        {
            Intent intent = new Intent(Intent.ActionSendto);
            // A mailto: URI with ActionSendto limits the match to email apps; the address itself
            // goes in the extra.
            intent.SetData(Uri.Parse("mailto:"));
            intent.PutExtra(Intent.ExtraEmail, new[] {_supportEmail });
            intent.PutExtra(Intent.ExtraSubject, LocalizedStrings.CustomerSupportRequest);

            var context = _getContext();

            var emailAppList = context.PackageManager.QueryIntentActivities(
                intent,
                0);
            if (emailAppList.IsNullOrEmpty())
            {
                return false;
            }

            // The chooser is shown only when more than one email app matches; a single match opens
            // directly.
            if (emailAppList.Count > 1)
            {
                intent = Intent.CreateChooser(intent, LocalizedStrings.SelectWhichAppYoudLikeToUse);
            }

            context.StartActivity(intent);
            return true;
        }

        public bool OpenSupportChat()
        {
            var context = _getContext();
            Uri uri = Uri.Parse(_supportChat);
            var intent = new Intent(Intent.ActionView, uri);
            context.StartActivity(intent);
            return true;
        }

        IChatLauncher ISupportService.GetChatLauncher() => _chatLauncher;
    }
}
