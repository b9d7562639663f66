/*
 * Drives the quote list screen. When the view is ready, it wires the view's tap streams to
 * navigation handlers. Each time the view appears, it reloads the quotes and the current
 * employee's edit permission. Tapping a quote opens its details by id, and tapping add opens the
 * add/edit view with a freshly reset quote. Both subscriptions are disposed and cleared when the
 * view completes.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Linq;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;

namespace VelraNia.Mobile.UI.Quotes
{
    public class QuoteMainViewDriver : ViewDriver<IQuoteMainView>
    {
        private readonly IQuoteService _quoteService;
        private readonly IViewFactory _viewFactory;
        private readonly IEmployeeService _employeeService;

        private bool _canEditQuote;
        private System.IDisposable _quoteTappedDisposable;
        private System.IDisposable _addQuoteTappedDisposable;

        public QuoteMainViewDriver(IQuoteMainView view, IQuoteService quoteService, IViewFactory viewFactory, IEmployeeService employeeService)
        {
            _quoteService = quoteService;
            _viewFactory = viewFactory;
            _employeeService = employeeService;
            SetView(view);
        }

        protected override void OnViewReady(IQuoteMainView view)
        {
            base.OnViewReady(view);
            // Disposing any earlier subscription first means a repeated ready call cannot leave
            // two handlers attached, which would navigate twice per tap.
            _quoteTappedDisposable?.Dispose();
            _quoteTappedDisposable = view.OnQuoteTapped.Subscribe(id => OnQuoteTapped(id));
            _addQuoteTappedDisposable?.Dispose();
            _addQuoteTappedDisposable = view.OnAddQuoteTapped.Subscribe(OnAddQuoteTapped);
        }

        protected override async Task OnViewAppearedAsync(IQuoteMainView view)
        {
            // Quotes with a DateDeleted value are dropped, and the rest are ordered with the
            // newest created first.
            var quotes = (await _quoteService.GetQuotesAsync())
                .EmptyIfNull()
                .Where(a => !a.DateDeleted.HasValue)
                .OrderByDescending(a => a.DateCreated);


            View?.SetQuotes(quotes);
            // The quotes are set before this second await, so the list shows without waiting for
            // the permission lookup. The add button is enabled only when the current user's
            // employee record grants EditQuotes.
            var permission = (await _employeeService.GetEmployeeAsync(_employeeService.User.EmployeeId)).Permissions;
            _canEditQuote = permission.EditQuotes;
            View?.SetAddQuotes(_canEditQuote);
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _quoteTappedDisposable?.Dispose();
            _quoteTappedDisposable = null;
            _addQuoteTappedDisposable?.Dispose();
            _addQuoteTappedDisposable = null;
        }

        /// <summary>
        /// The details view receives only the tapped quote's id through its parameter.
        /// </summary>
        private void OnQuoteTapped(int id)
        {
            var viewParam = new QuoteDetailsViewParam(id);
            var view = _viewFactory.GetView<IQuoteDetailsView>(viewParam);
            View?.NavigateToView(view, "quote_details", LocalizedStrings.QuoteDetails);
        }

        private void OnAddQuoteTapped(object item)
        {
            var quote = new Domain.Quote();
            quote.Reset();
            var addParams = new QuoteAddEditViewParam(quote);
            var view = _viewFactory.GetView<IQuoteAddEditView>(addParams);
            View.NavigateToView(view, "quote_add_edit", LocalizedStrings.CreateQuote);
        }
    }
}
