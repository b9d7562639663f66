/*
 * Drives the screen for creating or editing a quote, held in memory as one Quote object that every
 * handler shares. OnViewReady subscribes to the view's tap streams and renders the quote, and
 * OnViewCompleted disposes those subscriptions. The customer, line-item and cancel handlers either
 * change that Quote or open child views whose callbacks change it, then call SetQuote so the view
 * redraws. Saving passes the view's quote to IQuoteService, sends an analytics event on success
 * and pops the screen. QuoteAddEditViewParam carries the quote and two navigation flags into the
 * constructor.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using System.Linq;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.Quotes.LineItem;

namespace VelraNia.Mobile.UI.Quotes
{
    public class QuoteAddEditViewDriver : ViewDriver<IQuoteAddEditView>
    {
        /// <summary>
        /// Navigation tag used by both the add and the edit line-item screens.
        /// </summary>
        const string QuoteLineItemAddEditTag = "quote_line_item_add_tag";

        IDisposable _cancelTappedDisposable;
        IDisposable _saveTappedDisposable;
        IDisposable _customerTappedDisposable;
        IDisposable _customerDeleteTappedDisposable;
        IDisposable _lineItemTappedDisposable;
        IDisposable _addLineItemTappedDisposable;
        /// <summary>
        /// Holds only the save subscription of the most recent add-line-item screen; it is replaced
        /// on each add and disposed on completion.
        /// </summary>
        IDisposable _quoteLineItemLineItemSavedDisposable;

        /// <summary>
        /// The quote every handler reads and changes; it must not be null because OnViewReady reads
        /// its Id.
        /// </summary>
        readonly Quote _quote;
        /// <summary>
        /// Passed unchanged to every PopView call made in this driver.
        /// </summary>
        readonly bool _isPushedFromCustomerPicker;
        readonly bool _creatingQuoteFromJobDetails;
        readonly IQuoteService _quoteService;
        readonly IViewFactory _viewFactory;
        readonly IPickerHelper _pickerHelper;
        readonly ISynchronizer _synchronizer;
        readonly IReportingService _reportingService;
        readonly INetworkStatus _networkStatus;

        public QuoteAddEditViewDriver(IQuoteAddEditView view, QuoteAddEditViewParam paramz, IQuoteService quoteService, IViewFactory viewFactory, IPickerHelper pickerhelper,
            ISynchronizer synchronizer, IReportingService reportingService, INetworkStatus networkStatus)
        {
            _quote = paramz.Quote;
            _isPushedFromCustomerPicker = paramz.IsPushedFromCustomerPicker;
            _creatingQuoteFromJobDetails = paramz.CreatingQuoteFromJobDetails;
            _quoteService = quoteService;
            _viewFactory = viewFactory;
            _pickerHelper = pickerhelper;
            _synchronizer = synchronizer;
            _reportingService = reportingService;
            _networkStatus = networkStatus;
            SetView(view);
        }
        protected override void OnViewReady(IQuoteAddEditView view)
        {
            base.OnViewReady(view);

            // Each subscription is disposed before it is replaced, so repeated OnViewReady calls
            // don't leave duplicate handlers on the same stream.
            _cancelTappedDisposable?.Dispose();
            _cancelTappedDisposable = view.OnCancelTapped.Subscribe(OnCancelTapped);

            _saveTappedDisposable?.Dispose();
            // Wraps the async save in a lambda because the stream's handler returns nothing.
            _saveTappedDisposable = view.OnSaveTapped.Subscribe(async quote => await OnSaveTapped(quote));

            _customerTappedDisposable?.Dispose();
            _customerTappedDisposable = view.OnCustomerTapped.Subscribe(OnCustomerTapped);

            _customerDeleteTappedDisposable?.Dispose();
            _customerDeleteTappedDisposable = view.OnCustomerDeleteTapped.Subscribe(OnCustomerDeleteTapped);

            _lineItemTappedDisposable?.Dispose();
            _lineItemTappedDisposable = view.OnLineItemTapped.Subscribe(OnLineItemTapped);

            _addLineItemTappedDisposable?.Dispose();
            _addLineItemTappedDisposable = view.OnAddLineItemTapped.Subscribe(OnAddLineItemTapped);

            View?.SetQuote(_quote);
            // An Id of 0 marks a quote that has not been saved yet. It gets the create title, and
            // its customer may be removed unless the quote is being created from job details. The
            // customer of an existing quote can never be removed here.
            var isCreate = _quote.Id == 0;
            if (isCreate)
            {
                View?.SetTitle(LocalizedStrings.CreateQuote);
                View?.SetCanRemoveCustomer(!_creatingQuoteFromJobDetails);
            }
            else
            {
                View?.SetTitle(LocalizedStrings.EditQuote);
                View?.SetCanRemoveCustomer(false);
            }
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();

            _cancelTappedDisposable?.Dispose();
            _cancelTappedDisposable = null;

            _saveTappedDisposable?.Dispose();
            _saveTappedDisposable = null;

            _customerTappedDisposable?.Dispose();
            _customerTappedDisposable = null;

            _customerDeleteTappedDisposable?.Dispose();
            _customerDeleteTappedDisposable = null;

            _lineItemTappedDisposable?.Dispose();
            _lineItemTappedDisposable = null;

            _addLineItemTappedDisposable?.Dispose();
            _addLineItemTappedDisposable = null;

            _quoteLineItemLineItemSavedDisposable?.Dispose();
            _quoteLineItemLineItemSavedDisposable = null;

        }

        /// <summary>
        /// hasChanges comes from the view. With no changes the screen pops at once; otherwise it
        /// pops only after the user picks Discard in the alert.
        /// </summary>
        void OnCancelTapped(bool hasChanges)
        {

            if (hasChanges)
            {
                View?.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges, LocalizedStrings.AreYourSureYouWantToDiscardYourChanges, LocalizedStrings.Discard, LocalizedStrings.KeepEditing, (keepEditing) =>
                {
                    // keepEditing is true when the user chose to keep editing, so the screen stays
                    // open.
                    if (!keepEditing)
                    {
                        View?.PopView(_isPushedFromCustomerPicker);
                    }
                });
            }
            else
            {
                View?.PopView(_isPushedFromCustomerPicker);
            }
        }

        /// <summary>
        /// Saves the quote object passed by the view, but the customer check reads the shared
        /// _quote. A quote with no customer is rejected before any save is attempted.
        /// </summary>
        async Task OnSaveTapped(Quote quote)
        {
            View?.ShowLoading(LocalizedStrings.SavingQuote);
            if (_quote.Customer == null) 
            {
                View?.HideLoading();
                View?.ShowMessage(LocalizedStrings.PleaseAddCustomerBeforeSavingQuote);
                View?.HideLoading();
                return;
            }
            // Captured before the save so the analytics event reflects whether the quote was new
            // when Save was tapped; for example, Id 0 reports Quote Created.
            int quoteId = quote.Id;
            bool isSuccess = await _quoteService.SaveQuote(quote,true);
            if (isSuccess)
            {
                // The event is sent only when SaveQuote returns true, and it is tagged online or
                // offline from the current reachability.
                string networkstatus = _networkStatus.GetInternetReachability() ? "online" : "offline";
                string result = quoteId == 0 ? "Quote Created" : "Quote Edited";
                _reportingService.Event(result, new Dictionary<string, string> { { "Network Status", networkstatus } });
            }
            // The screen pops whether or not the save succeeded.
            View?.PopView(_isPushedFromCustomerPicker);
            View?.HideLoading();
        }

        /// <summary>
        /// With no customer yet, opens a searchable customer picker; with a customer already set,
        /// opens that customer's edit screen instead.
        /// </summary>
        void OnCustomerTapped(object paramz)
        {
            if (_quote.Customer == null)
            {
                var pickerParams = new CustomerPickerParam(
                    async () =>
                    {
                        // Loads picker items for a customer search; the last delegate below
                        // refreshes the list by syncing customers.
                        return await _pickerHelper.GetCustomerItems(true,PickerType.CustomerSearch);
                    }, selectedCustomer =>
                    {
                        if(selectedCustomer.Customer != null)
                        {
                            // Selecting the customer already attached leaves the quote untouched;
                            // otherwise the customer object, its CustomerId and its local Id are
                            // set together.
                            if(_quote.LocalCustomerId != selectedCustomer.Customer.Id)
                            {
                                _quote.Customer = selectedCustomer.Customer;
                                _quote.CustomerId = selectedCustomer.Customer.CustomerId;
                                _quote.LocalCustomerId = selectedCustomer.Customer.Id;
                                View?.SetQuote(_quote);
                            }
                        }
                        // Pops the picker after any selection, even one that carries no customer.
                        View?.PopView(_isPushedFromCustomerPicker);
                    }, searchTest =>
                    {

                    },
                    async () => await _synchronizer.SyncCustomers(),
                    true, false, string.Empty, PickerType.CustomerPicker);
                var view = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(pickerParams);
                View?.NavigateToView(view, "customer_search", LocalizedStrings.Customer);
            }
            else
            {
                var viewParams = new AddEditCustomerViewParam(_quote.Customer);
                var view = _viewFactory.GetView<IAddEditCustomerView>(viewParams);
                View?.NavigateToView(view, "customer_add_edit", LocalizedStrings.CustomerEdit);
            }
        }

        /// <summary>
        /// Clears all three customer fields together so they stay consistent with how
        /// OnCustomerTapped sets them.
        /// </summary>
        void OnCustomerDeleteTapped(object paramz)
        {
                _quote.Customer = null;
                _quote.LocalCustomerId = null;
                _quote.CustomerId = null;
                View?.SetQuote(_quote);
        }

        /// <summary>
        /// Opens the edit screen for the tapped line item. The sender is cast with as, so a sender
        /// that is not a QuoteLineItem arrives as null.
        /// </summary>
        void OnLineItemTapped (object sender)
        {
            // Edit Existing Line Item
            var viewParams = new QuoteLineItemAddEditViewParam(sender as QuoteLineItem);
            var view = _viewFactory.GetView<IQuoteLineItemAddEditView>(viewParams);

            view.OnSaveTapped.Subscribe(quoteLineItem =>
            {
                var sectionToEdit = _quote.SectionList.SelectMany(section => section.LineItemList.Where(lineItem => lineItem.Order == quoteLineItem.Order)).FirstOrDefault();

                // Redraws the quote after the line-item screen saves.
                View?.SetQuote(_quote);
            }, error => { }
            );

            // Line items are identified by Order. Removal deletes every item in every section
            // whose Order equals the removed item's, so Order values must stay unique across the
            // whole quote.
            view.OnRemoveTapped.Subscribe(quoteLineItem =>
            {
                _quote.SectionList.ForEach(section =>
                {
                    section.LineItemList.RemoveAll(lineItem => lineItem.Order == quoteLineItem.Order);
                });

                View?.SetQuote(_quote);
            }, error => { }
            );

            View?.NavigateToView(view, QuoteLineItemAddEditTag, LocalizedStrings.EditLineItem);
        }

        /// <summary>
        /// Makes sure at least one section exists, then opens an add screen for a new line item,
        /// which is appended to the last section when it is saved.
        /// </summary>
        void OnAddLineItemTapped (object sender)
        {
            if (_quote.SectionList.IsNullOrEmpty())
            {
                if (_quote.SectionList == null)
                    _quote.SectionList = new List<QuoteSection>();
                var newSection = new QuoteSection();
                newSection.Reset();
                // Sections and line items share one Order sequence. The next value is one more
                // than the highest Order of any section or of any item in it; for example, a
                // section with Order 1 holding items 2 and 3 gives 4.
                newSection.Order = _quote.SectionList.MaxOrDefault(a => Math.Max(a.LineItemList.MaxOrDefault(i => i.Order), a.Order)) + 1;
                _quote.SectionList.Add(newSection);
            }

            // Add Line Item
            var newLineItem = new QuoteLineItem();
            newLineItem.Reset();
            // Computed after any new section has been added, so that section's Order is counted
            // too.
            newLineItem.Order = _quote.SectionList.MaxOrDefault(a => Math.Max(a.LineItemList.MaxOrDefault(i => i.Order), a.Order)) + 1;
            var viewParams = new QuoteLineItemAddEditViewParam(newLineItem, true);
            var view = _viewFactory.GetView<IQuoteLineItemAddEditView>(viewParams);

            // Disposes the previous add screen's save subscription so that only this screen's save
            // adds an item.
            _quoteLineItemLineItemSavedDisposable?.Dispose();
            _quoteLineItemLineItemSavedDisposable = view.OnSaveTapped.Subscribe(quoteLineItem =>
            {
                // New items always go into the last section in the list.
                var section = _quote.SectionList.LastOrDefault();
                section?.LineItemList.Add(quoteLineItem);
                View?.SetQuote(_quote);
            }, error => { }
            );

            View?.NavigateToView(view, QuoteLineItemAddEditTag, LocalizedStrings.AddLineItem);
        }
    }

    /// <summary>
    /// Constructor arguments for the add/edit screen. Quote defaults to null, but the driver needs
    /// a non-null quote.
    /// </summary>
    public class QuoteAddEditViewParam
    {
        public Quote Quote { get; }
        public bool IsPushedFromCustomerPicker { get; private set; }
        public bool CreatingQuoteFromJobDetails { get; private set; }

        public QuoteAddEditViewParam(Quote quote = null, bool isPushedFromCustomerPicker = false, bool creatingQuoteFromJobDetails =false)
        {
            Quote = quote;
            CreatingQuoteFromJobDetails = creatingQuoteFromJobDetails;
            IsPushedFromCustomerPicker = isPushedFromCustomerPicker;
        }
    }
}
