/*
 * Shows one quote's status and display id, hosts a child communication-tabs fragment for that
 * quote, and turns taps on the PDF button and the options menu into observable events for
 * listeners of IQuoteDetailsView. Calls such as SetQuoteDetails, ShowLoading and ShowMessage come
 * from outside and are marshalled onto the UI thread through Activity, so they do nothing while
 * the fragment is detached. The views and the injected view factory are set up in OnViewReady, so
 * the setters need it to have run first. ShowOptionButton toggles HasOptionsMenu, which decides
 * whether OnCreateOptionsMenu builds the menu whose picks feed OnOptionsValueTapped.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using LocalizedStrings = VelraNia.Mobile.UI.LocalizedStrings;
using AndroidX.Fragment.App;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.UI.Quotes;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteDetails
{
    public class QuoteDetailsFragment : DrivenFragment, IQuoteDetailsView
    {
        /// <summary>
        /// The subjects are exposed only as IObservable, so outside code can subscribe but only
        /// this fragment can emit.
        /// </summary>
        private readonly Subject<object> _onViewPdfTapped = new Subject<object>();
        private readonly Subject<object> _onOptionsTapped = new Subject<object>();
        private readonly Subject<QuoteDetailsOptions> _onOptionsValueTapped = new Subject<QuoteDetailsOptions>();

        private Android.Widget.ProgressBar _progressBar;
        private TextView _quoteStatusCodeLabel;
        private TextView _quoteDisplayIdLabel;

        public IObservable<object> OnViewPdfTapped => _onViewPdfTapped;
        public IObservable<object> OnOptionsTapped => _onOptionsTapped;
        public IObservable<QuoteDetailsOptions> OnOptionsValueTapped => _onOptionsValueTapped;

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnViewReady; before that it is null, so
        /// SetQuoteDetails must not run earlier.
        /// </summary>
        [Inject]
        private VelraNia.Mobile.UI.IViewFactory _viewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.quote_details_fragment, container, false);

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            // Injection runs after the base setup so that the view factory is available to later
            // calls.
            ServiceInjector.InjectProperties(this);

            _progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar);

            // quote pdf button
            var viewPdfBtn = view.FindViewById<Android.Widget.Button>(Resource.Id.btnQuotePdf);
            _quoteStatusCodeLabel = view.FindViewById<TextView>(Resource.Id.quoteStatusLabel);
            _quoteDisplayIdLabel = view.FindViewById<TextView>(Resource.Id.quoteTitleLabel);

            // The fragment itself is the payload; listeners only learn that a tap happened.
            viewPdfBtn.SetOnClickListener(new OnClickListener(v => _onViewPdfTapped.OnNext(this)));
            viewPdfBtn.Text = LocalizedStrings.ViewPdf;
        }

        /// <summary>
        /// Activity is null once the fragment is detached, and the null-conditional then skips the
        /// update instead of throwing.
        /// </summary>
        public void HideLoading() => Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);

        public override void OnError(string message) { ShowMessage(message); }

        public void PopView() => NavigationHelper.Pop();

        public void SetQuoteDetails(Quote quote)
        {
            // View changes and fragment transactions belong on the Android UI thread, so the whole
            // update, including the child fragment swap, is posted there.
            Activity?.RunOnUiThread(() =>
            {
                // A null quote leaves both labels empty, but the parameter and the child fragment
                // are still built from it.
                _quoteStatusCodeLabel.Text = quote?.GetStatusText();
                _quoteDisplayIdLabel.Text = quote?.QuoteDisplayId;

                var param = new QuoteSummaryEntityParam(quote);
                // The factory gets the quote parameter paired with a null second item, and the
                // result is cast with as, so any view that is not a CommunicationIndexFragment
                // comes back null.
                var fragment = _viewFactory.GetView<IQuoteCommunicationIndexView>(
                    new Tuple<QuoteSummaryEntityParam, object>(param, null)) as CommunicationIndexFragment;

                // The tab strip is tinted with WarmDarkGray, resolved through the label's context.
                var titleColor = Common.Utils.GetResourceColor(_quoteStatusCodeLabel.Context, Resource.Color.WarmDarkGray);
                fragment.SetTabControlBackgroundColor(titleColor);

                // Replacing under one fixed container and tag means a second call swaps out the
                // earlier tabs rather than stacking another fragment; CommitAllowingStateLoss lets
                // the commit run even after the activity has saved its state, and the change may
                // then be lost on restore.
                ChildFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.quote_details__tabs, fragment, "quotedetails_tabs")
                    .CommitAllowingStateLoss();
            });
        }


        /// <summary>
        /// The message argument is ignored; only the progress bar is shown.
        /// </summary>
        public void ShowLoading(string message = null) => Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);

        public void ShowMessage(string message) =>
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());

        /// <summary>
        /// The URI is handed to an external viewer through a system chooser titled with the
        /// localized prompt, with the type fixed as PDF.
        /// </summary>
        public void DisplayPDF(string uri)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.Parse(uri), "application/pdf");
            var chooser = Android.Content.Intent.CreateChooser(intent, LocalizedStrings.ChooseAnApplication);
            StartActivity(chooser);
        }

        public bool ShowQuoteOptions(int quoteID, List<QuoteDetailsOptions> options)
        {
            return true;
        }

        /// <summary>
        /// Item titles come from localized strings each time the menu is built, replacing whatever
        /// the menu resource holds.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.quote_details_option_menu, menu);

            var updateStatus = menu.FindItem(Resource.Id.update_status);
            updateStatus.SetTitle(LocalizedStrings.UpdateStatus);

            var sendQuote = menu.FindItem(Resource.Id.send_quote);
            sendQuote.SetTitle(LocalizedStrings.SendQuote);

            var createJob = menu.FindItem(Resource.Id.create_job);
            createJob.SetTitle(LocalizedStrings.CreateJob);

            var editQuote = menu.FindItem(Resource.Id.edit_quote);
            editQuote.SetTitle(LocalizedStrings.EditQuote);

            // With the options button turned on, all four items are forced visible, so items
            // hidden in the menu resource still appear.
            if (HasOptionsMenu)
            {
                menu?.FindItem(Resource.Id.update_status).SetVisible(true);
                menu?.FindItem(Resource.Id.create_job).SetVisible(true);
                menu?.FindItem(Resource.Id.send_quote).SetVisible(true);
                menu?.FindItem(Resource.Id.edit_quote).SetVisible(true);
            }
        }

        /// <summary>
        /// Each known item id maps to exactly one QuoteDetailsOptions value and unknown ids emit
        /// nothing; the base result is returned in every case, so this method never itself reports
        /// the item as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var update_status = Resource.Id.update_status;
            var create_job = Resource.Id.create_job;
            var send_quote = Resource.Id.send_quote;
            var edit_quote = Resource.Id.edit_quote;


            if (item.ItemId == update_status)
            {
                _onOptionsValueTapped.OnNext(QuoteDetailsOptions.UpdateStatus);

            }
            else if (item.ItemId == create_job)
            {
                _onOptionsValueTapped.OnNext(QuoteDetailsOptions.CreateJob);

            }
            else if (item.ItemId == send_quote)
            {
                _onOptionsValueTapped.OnNext(QuoteDetailsOptions.SendQuote);
            }
            else if (item.ItemId == edit_quote)
            {
                _onOptionsValueTapped.OnNext(QuoteDetailsOptions.Edit);
            }

            return base.OnOptionsItemSelected(item);
        }

        public void ShowOptionButton(bool show)
        {
            // Setting HasOptionsMenu asks the host to rebuild its menu, which is what runs
            // OnCreateOptionsMenu.
            HasOptionsMenu = show;
        }

        public void NavigateToView(Mobile.Views.IView view, string tag, string title)
        {
            // The view is cast with as, so only DrivenFragment implementations can be pushed.
            NavigationHelper.Push(view as DrivenFragment, tag, title);
        }

		public void ShowAlert(string header, string body)
		{
            Dialogs.SimpleAlert(Context, header, body).Show();
		}
    }
}
