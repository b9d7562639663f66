/*
 * Shows the support contact screen. OnViewReady fills the localized labels and turns taps on the
 * chat, email and phone rows into emissions on three subjects, which the ISupportIndexView
 * interface exposes to its presenter. Error text reaches the user in two ways, depending on
 * whether OnError is called on the class or through the IView interface. Failed attempts to open a
 * contact channel get an alert.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Views;
using Google.Android.Material.Snackbar;
using VelraNia.Mobile.UI;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.Support
{
    public class SupportIndexFragment : Fragments.DrivenFragment, ISupportIndexView
    {
        /// <summary>
        /// Each subject emits the fragment itself on a tap, because only the event matters. They
        /// are reachable only through the explicit ISupportIndexView members below.
        /// </summary>
        private readonly Subject<object> _launchChat = new Subject<object>();
        private readonly Subject<object> _launchEmail = new Subject<object>();
        private readonly Subject<object> _launchPhone = new Subject<object>();

        IObservable<object> ISupportIndexView.LaunchChatTapped => _launchChat;

        IObservable<object> ISupportIndexView.EmailTapped => _launchEmail;

        IObservable<object> ISupportIndexView.PhoneTapped => _launchPhone;

        string ISupportIndexView.SupportEmail { get => string.Empty; set { } }
        string ISupportIndexView.SupportPhoneNumber { get => string.Empty; set { } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_support, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            var supportHeader = view.FindViewById<TextView>(Resource.Id.support_header);

            supportHeader.Text = LocalizedStrings.QuestionsOrConcerns;

            var supportBody = view.FindViewById<TextView>(Resource.Id.support_body);

            supportBody.Text = LocalizedStrings.ReachOutToOurSupportTeam;

            var supportCallUsButton = view.FindViewById<TextView>(Resource.Id.support_call_us_btn);

            supportCallUsButton.Text = LocalizedStrings.Call;

            var supportEmailUsButton = view.FindViewById<TextView>(Resource.Id.support_email_us_btn);

            supportEmailUsButton.Text = LocalizedStrings.Email;

            var supportLiveHelpButton = view.FindViewById<TextView>(Resource.Id.support_live_help_btn);

            supportLiveHelpButton.Text = LocalizedStrings.Chat;

            var supportLiveHelpHours = view.FindViewById<TextView>(Resource.Id.support_live_help_hours);

            supportLiveHelpHours.Text = LocalizedStrings.LiveHelpHours;            

            var mondayFridayHours = view.FindViewById<TextView>(Resource.Id.monday_friday_hours);
            // Replaces the literal word "Hours" in the layout's own text with the localized word;
            // a layout text without that word stays unchanged. The same is done for each of the
            // three day rows.
            mondayFridayHours.Text = mondayFridayHours.Text.Replace("Hours", LocalizedStrings.Hours);

            var saturdayHours = view.FindViewById<TextView>(Resource.Id.saturday_hours);
            saturdayHours.Text = saturdayHours.Text.Replace("Hours", LocalizedStrings.Hours);

            var sundayHours = view.FindViewById<TextView>(Resource.Id.sunday_hours);
            sundayHours.Text = sundayHours.Text.Replace("Hours", LocalizedStrings.Hours);

            // Taps are taken on the support_live_help, support_email_us and support_call_us views,
            // not on the *_btn text views labelled above.
            var supportChat = view.FindViewById<TextView>(Resource.Id.support_live_help);
            supportChat.SetOnClickAction(_ => _launchChat.OnNext(this));

            var supportEmail = view.FindViewById<TextView>(Resource.Id.support_email_us);
            supportEmail.SetOnClickAction(_ => _launchEmail.OnNext(this));

            var supportPhone = view.FindViewById<TextView>(Resource.Id.support_call_us);
            supportPhone.SetOnClickAction(_ => _launchPhone.OnNext(this));
        }

        /// <summary>
        /// Runs when OnError is called on the class type, and shows a short toast.
        /// </summary>
        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Used when the presenter could not open chat, email or phone; the message appears in an
        /// alert titled with the localized not-supported text.
        /// </summary>
        void ISupportIndexView.ShowOpenAttemptFailed(string message)
        {
            Dialogs.SimpleAlert(Context, LocalizedStrings.NotSupported, message).Show();
        }

        /// <summary>
        /// Runs when OnError is called through the IView interface, and shows a snackbar anchored
        /// on the fragment's root View, which must already exist.
        /// </summary>
        void VelraNia.Mobile.Views.IView.OnError(string message)
        {
            Snackbar.Make(View, message, 0).Show();
        }

        void ISupportIndexView.OnSetWorkingHours(string hoursTitle, IDictionary<string, string> workingHours)
        {
        }

        void ISupportIndexView.OnSetIsOpen(bool isOpen, string message)
        {
        }
    }
}
