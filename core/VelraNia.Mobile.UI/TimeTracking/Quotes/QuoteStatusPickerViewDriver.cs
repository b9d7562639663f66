/*
 * Lets an authenticated user change a quote's status from a list of every QuoteStatusType value. A
 * selection updates the in-memory Quote: it stamps the status change time and, for Sent, sets a
 * first issue date. The change is then handed to the QuoteStatusChanged callback from
 * QuoteStatusPickerParam. Choosing ChangesRequested first opens an editor whose callback records
 * the requested change before calling that callback; other statuses call it directly and close the
 * picker.
 */
using System;
using System.Linq;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Authentication;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteStatusPickerViewDriver : ViewDriver<IQuotesStatusPickerView>
    {
        IDisposable _cancelTapped;
        IDisposable _optionTapped;

        readonly Quote _quote;
        readonly QuoteStatusPickerParam _param;
        readonly IViewFactory _viewFactory;
        readonly Func<User> _getUser;
        readonly ReadOnlyCollection<QuoteStatusType> _quoteStatuses;

        public QuoteStatusPickerViewDriver(IQuotesStatusPickerView view, QuoteStatusPickerParam param, Func<User> getUser, IViewFactory viewFactory)
        {
            _param = param;
            _quote = param.Quote;
            _getUser = getUser;
            _viewFactory = viewFactory;
            // Enum.GetValues returns aliased members once per name, so Distinct keeps each
            // underlying value only once.
            _quoteStatuses = new ReadOnlyCollection<QuoteStatusType>(((QuoteStatusType[])Enum.GetValues(typeof(QuoteStatusType))).Distinct().ToList());

            SetView(view);
        }

        protected override void OnViewReady(IQuotesStatusPickerView view)
        {
            base.OnViewReady(view);
            _cancelTapped?.Dispose();
            _cancelTapped = view.CancelTapped.Subscribe(CancelTapped);

            _optionTapped?.Dispose();
            // Any exception from the selection handler only hides the loading indicator; nothing
            // else is done with it.
            _optionTapped = view.QuoteStatusSelected.Subscribe(async obj => { try { await QuoteStatusSelectedAsync(obj); } catch (Exception) { View?.HideLoading(); } });
            View?.SetQuoteStatusList(_quoteStatuses);
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();

            _cancelTapped?.Dispose();
            _cancelTapped = null;
            _optionTapped?.Dispose();
            _optionTapped = null;
        }

        async Task QuoteStatusSelectedAsync(QuoteStatusType state)
        {
            // Non-authenticated users get no response: no loading is shown and the quote is left
            // unchanged.
            if (!(_getUser() is AuthenticatedUser))
                return;

            View?.ShowLoading(LocalizedStrings.UpdatingQuoteStatusDotDotDot);

            // The quote is stamped only when the status differs. IssueDate is set on the first
            // move to Sent and kept afterwards.
            bool hasChanged = _quote.Status != state;
            if (hasChanged)
            {
                if (state == QuoteStatusType.Sent)
                {
                    if (!_quote.IssueDate.HasValue)
                        _quote.IssueDate = DateTime.UtcNow;
                }

                _quote.Status = state;
                _quote.StatusChangeDate = DateTime.UtcNow;
            }

            if (state == QuoteStatusType.ChangesRequested)
            {

                // The editor's callback receives the typed text. An empty message adds no
                // requested change and skips QuoteStatusChanged, but the editor still pops.
                QuoteRequestChangesEditParam viewParams = new QuoteRequestChangesEditParam(async reqChangesStr =>
                {
                    View?.ShowLoading(LocalizedStrings.UpdatingQuoteStatusDotDotDot);

                    if (!string.IsNullOrEmpty(reqChangesStr))
                    {
                        // The new change is linked to the quote by both its local Id and its
                        // QuoteId, and it is marked as not synced.
                        var addedChange = new QuoteRequestedChange
                        {
                            Message         = reqChangesStr,
                            LocalQuoteId    = _quote.Id,
                            QuoteId         = _quote.QuoteId,
                            IsSynced        = false,
                            DateCreated     = DateTime.UtcNow,
                            EmployeeId      = _getUser().EmployeeId,
                        };
                        _quote.RequestedChangeList.Add(addedChange);

                        await _param.QuoteStatusChanged(_quote);
                    }

                    View?.HideLoading();
                    View?.PopView();
                });

                var view = _viewFactory.GetView<IQuoteRequestedChangesEditView>(viewParams);
                View?.NavigateToView(view, "ChangesRequested", LocalizedStrings.ChangesRequested);
            }
            else
            {
                // For other statuses, QuoteStatusChanged runs only when the status actually
                // changed; the picker then pops either way.
                if (hasChanged)
                    await _param.QuoteStatusChanged(_quote);
                View?.HideLoading();
                View?.PopView();
            }

            View?.HideLoading();
        }


        void CancelTapped(object obj)
        {
            View?.PopView();
        }
    }
}
