/*
 * Collects the subject, body, recipients and an email-me-a-copy choice for sending a quote by
 * email, and reports the send and back actions as observables. Text edits and checkbox clicks set
 * _hasChanges, which is sent with each back press so a listener can decide whether to call
 * ShowDiscardChangesAlert before PopView. The back-press subscription is made in OnResume and
 * dropped in OnViewCompleted. The Send menu item builds a QuoteSend from the fields and emits it
 * together with the raw recipients text.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Quotes;
using System;
using System.Collections.Generic;
using Android.Text;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages
{
    public class QuoteSendFragment : DrivenFragment, IQuoteSendView
    {
        /// <summary>
        /// Recipients travel beside the QuoteSend as the unparsed text of the recipients field.
        /// </summary>
        private readonly Subject<(QuoteSend quoteSend, string recipients)>
            _quoteSendTappedSub = new Subject<(QuoteSend quoteSend, string recipients)>();
        private readonly Subject<bool> _cancelTapped = new Subject<bool>();
        /// <summary>
        /// Starts false and is only ever set to true here, so after the first edit every later back
        /// press reports changes.
        /// </summary>
        private bool _hasChanges;

        private Android.Widget.EditText subjectTextView;
        
        private Android.Widget.EditText emailRecipentsTextView;
        private Android.Widget.EditText emailBodyTextView;
        private Android.Widget.CheckBox emailMeACopyCheckbox;
        private Android.Widget.ProgressBar _progressBar;

        private IDisposable _backtapDisp;

        public IObservable<(QuoteSend quoteSend, string recipients)> SendQuoteTapped => _quoteSendTappedSub;
        public IObservable<bool> CancelTapped => _cancelTapped;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.quotes_stage_send, container, false);

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.quote_send_menu, menu);

            var send = menu.FindItem(Resource.Id.send);
            send.SetTitle(LocalizedStrings.Send);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Disposing first keeps a single subscription across repeated resumes; when the
            // activity is not a MainActivity, no subscription is made at all.
            _backtapDisp?.Dispose();
            // The pushed value is ignored; each back press only emits the current change flag.
            _backtapDisp = (Activity as MainActivity)?.BackPressListener?.Subscribe(continueBack =>
            {

                _cancelTapped.OnNext(_hasChanges);
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var send = Resource.Id.send;

            var id = item.ItemId;

            if (id == send)
            {
                OnSendTapped();
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            // Turns on the menu that holds the Send item.
            HasOptionsMenu = true;

            _progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBarEmail);
           
            
            emailRecipentsTextView = view.FindViewById<Android.Widget.EditText>(Resource.Id.editTextEmailRecipents);
            subjectTextView = view.FindViewById<Android.Widget.EditText>(Resource.Id.textViewEmailSubject);
            emailBodyTextView = view.FindViewById<Android.Widget.EditText>(Resource.Id.editTextEmailBody);
            emailMeACopyCheckbox = view.FindViewById<Android.Widget.CheckBox>(Resource.Id.checkbox_email_copy);

            // This default is not counted as a change, because only clicks on the checkbox set the
            // flag.
            emailMeACopyCheckbox.Checked = true;

            emailRecipentsTextView.RequestFocus();
            // Focus goes to the recipients field and the keyboard is forced open, so typing can
            // start at once.
            InputMethodManager iMM = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
            iMM.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

           
            // Every text change counts, including text set later through SetSubject,
            // SetEmailMessasgeBody or SetEmailRecipients.
            emailRecipentsTextView.TextChanged += OnTextChanged;
            subjectTextView.TextChanged += OnTextChanged;
            emailBodyTextView.TextChanged += OnTextChanged;

            emailMeACopyCheckbox.SetOnClickListener(new OnClickListener(e => _hasChanges = true));

            var toLabel = view.FindViewById<TextView>(Resource.Id.toLabel);
            toLabel.Text = LocalizedStrings.To;
            
            var emailMeACopyLabel = view.FindViewById<Android.Widget.TextView>(Resource.Id.checkbox_email_copy);
            emailMeACopyLabel.Text = LocalizedStrings.EmailMeACopy;

            var subjectLabel = view.FindViewById<TextView>(Resource.Id.subjectLabel);
            subjectLabel.Text = LocalizedStrings.Subject;
            
        }

        protected override void OnViewCompleted()
        {
            // Dropped when the view finishes, so back presses stop emitting cancel events for this
            // screen.
            _backtapDisp?.Dispose();
            _backtapDisp = null;

            base.OnViewCompleted();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // The keyboard is dismissed after teardown as well, in case the screen closes without
            // PopView.
            HideKeyboard();
        }

        private void OnSendTapped()
        {
            // Field values are read at tap time, so the latest edits are sent.
            var quote = new QuoteSend
            {
                SendCopyToMyself = emailMeACopyCheckbox.Checked,
                Body = emailBodyTextView.Text,
                Recipients = new List<string>(),
                Subject = subjectTextView.Text
            };

            _quoteSendTappedSub.OnNext((quoteSend: quote, recipients: emailRecipentsTextView.Text));
        }

        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, System.Action<bool> action)
        {
			// The dialog's boolean result is passed straight to the caller's action, which decides
			// what staying or leaving means.
			Dialogs.Confirm(Context, header, body, ok, stay =>
			{
				action.Invoke(stay);

			}, cancel).Show();
        }

        public void PopView()
        {
            // The keyboard is hidden before popping so it does not stay open over the previous
            // screen.
            HideKeyboard();
            NavigationHelper.Pop();
        }

        private void HideKeyboard()
        {
            // The recipients field serves as the anchor view for dismissing the keyboard.
            Common.Extensions.DismissKeyboard(emailRecipentsTextView, Activity);
        }

        public void HideLoading() => Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);

        public override void OnError(string message) { ShowMessage(message); }

        /// <summary>
        /// The message argument is ignored; only the progress bar is shown.
        /// </summary>
        public void ShowLoading(string message) => Activity?.RunOnUiThread(
            () => _progressBar.Visibility = ViewStates.Visible);

        public void ShowMessage(string message) =>
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _hasChanges = true;
        }

        public void SetSubject(string subject) =>
            Activity?.RunOnUiThread(() => subjectTextView.Text = subject);

        public void SetEmailMessasgeBody(string emailBody) =>
            Activity?.RunOnUiThread(() => emailBodyTextView.Text = emailBody);

        public void SetEmailRecipients(string recipientList) =>
            Activity?.RunOnUiThread(() => emailRecipentsTextView.Text = recipientList);
    }
}
