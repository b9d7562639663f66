/*
 * Drives the quote email send screen. When the view is ready, it subscribes to send and cancel
 * taps. It fills the subject and message from the quote settings and the recipient field from the
 * quote's email list. On send, the edited recipient text is split and validated off the UI thread,
 * and any invalid entry stops the send with a message. Otherwise, when online, the send record
 * receives the recipients and the quote id, is submitted through the quote service, and the view
 * is popped. Cancel asks before discarding pending changes.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.UI.Quotes
{
    public class QuoteSendViewDriver : ViewDriver<IQuoteSendView>
    {
        private IDisposable _quoteSendTappedDisp;
        private IDisposable _cancelTapDispose;
        private readonly IReportingService _reportingService;
        private readonly Services.IQuoteService _quoteService;
        private readonly QuoteSendParam _quoteSendParam;
        private readonly INetworkStatus _networkStatus;

        public QuoteSendViewDriver(IReportingService reportingService, Services.IQuoteService quoteService, INetworkStatus networkStatus, QuoteSendParam param, IQuoteSendView view)
        {
            _quoteSendParam = param;
            _reportingService = reportingService;
            _quoteService = quoteService;
            _networkStatus = networkStatus;
            SetView(view);
        }

        protected override void OnViewReady(IQuoteSendView view)
        {
            base.OnViewReady(view);
            _quoteSendTappedDisp?.Dispose();
            _quoteSendTappedDisp = view.SendQuoteTapped.Subscribe(async _ => await QuoteSendTapped(_));

            _cancelTapDispose?.Dispose();
            _cancelTapDispose = view.CancelTapped.Subscribe(OnCancelTapped);

            var quoteSettings = _quoteService.GetQuoteSettings();

            var quoteSubject = quoteSettings?.QuoteEmailSubject ?? string.Empty;
            view?.SetSubject(quoteSubject);

            var emailMsg = quoteSettings?.QuoteEmailMessage ?? string.Empty;
            view?.SetEmailMessasgeBody(emailMsg);

            var emailList = _quoteSendParam?.Quote?.EmailList is null ? Enumerable.Empty<string>() :
                (from QuoteEmail a in _quoteSendParam.Quote.EmailList where a != null select a.Email);
            var emailListString = string.Join(", ", emailList);
            view?.SetEmailRecipients(emailListString);
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _quoteSendTappedDisp?.Dispose();
            _quoteSendTappedDisp = null;
            _cancelTapDispose?.Dispose();
            _cancelTapDispose = null;
        }

        private async Task QuoteSendTapped((QuoteSend, string) quoteSendObj)
        {
            try
            {
                var (emailList, isInvalidEmailFound) = await Task.Run(() =>
                {
                    // Each comma-separated entry is trimmed, stripped of inner spaces and passed
                    // through GetValidEmail. The projection is lazy, so the same query is
                    // enumerated by Any here and again wherever Recipients is later read.
                    var emailList = quoteSendObj.Item2.Split(',').Select(a => a.Trim().Replace(" ", string.Empty).GetValidEmail());
                    // Any entry mapped to an empty string marks the whole list invalid, so nothing
                    // is sent.
                    bool isInvalidEmailFound = emailList.Any(a => a == string.Empty);
                    return (emailList, isInvalidEmailFound);
                });

                if (isInvalidEmailFound)
                {
                    View?.ShowMessage(LocalizedStrings.EnterValidEmail);
                    return;
                }

                View?.ShowLoading(LocalizedStrings.SendingQuoteDotDotDot);

                // Offline, the loading indicator is hidden and a no-network error is shown
                // instead. The finally block hides loading again, so every path ends with it
                // hidden.
                if (_networkStatus.GetInternetReachability())
                {
                    quoteSendObj.Item1.Recipients = emailList;
                    // QuoteId.Value requires the quote to already have an id. If it is null, the
                    // exception is caught below and the view stays open.
                    quoteSendObj.Item1.QuoteId = _quoteSendParam.Quote.QuoteId.Value;
                    await _quoteService.AddQuoteSend(quoteSendObj.Item1);
                    View?.PopView();
                }
                else
                {
                    View?.HideLoading();
                    View?.OnError(LocalizedStrings.NoNetwork);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed send, is reported here and is not shown to the
                // user, and the view is not popped.
                _reportingService.HandledException(e);
            }
            finally
            {
                View?.HideLoading();
            }
        }

        /// <summary>
        /// changesPending comes from the view. With pending changes, the alert's callback pops the
        /// view only when the user did not choose to keep editing; with no pending changes, the
        /// view pops at once.
        /// </summary>
        private void OnCancelTapped(bool changesPending)
        {
            if (changesPending)
            {
                View.ShowDiscardChangesAlert(
                    LocalizedStrings.DiscardChanges,
                    LocalizedStrings.AreYourSureYouWantToDiscardYourChanges,
                    LocalizedStrings.Discard,
                    LocalizedStrings.KeepEditing,
                    keepEditing => { if (!keepEditing) View?.PopView(); });
            }
            else
            {
                View?.PopView();
            }
        }
    }
}
