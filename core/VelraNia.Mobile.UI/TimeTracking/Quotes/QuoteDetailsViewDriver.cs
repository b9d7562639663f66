/*
 * Shows one quote's details: on appearance it wires the PDF, options and option-value tap streams,
 * stores the requested tab id on the communication tab service, and then loads the employee's
 * permissions and the server quote. If loading fails, it shows a message and pops the screen. The
 * loaded quote in _quote backs the status, send, create-job and edit options, and the status and
 * send options open a customer picker first when the quote has no customer. Subscriptions are
 * released and the tab service reset to tab 0 when the view completes.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.UI.Helpers;
using System.Linq;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    /// <summary>
    /// SelectedTabId defaults to 0 and is passed unchanged to SetCurrentTabId when the details view
    /// appears.
    /// </summary>
    public class QuoteDetailsViewParam
    {
        public int LocalQuoteId { get; set; }
        public int SelectedTabId { get; set; }

        public QuoteDetailsViewParam(int localQuoteId, int selectedTabId = 0)
        {
            LocalQuoteId = localQuoteId;
            SelectedTabId = selectedTabId;
        }
    }
    
    public class QuoteDetailsViewDriver : ViewDriver<IQuoteDetailsView>
    {
        private IDisposable _onViewPdfTapped;
        private IDisposable _onQuoteOptionsTapped;
        private IDisposable _onQuoteOptionValueTapped;
        private readonly QuoteDetailsViewParam _param;
        /// <summary>
        /// Stays null until a quote loads; the PDF handler does nothing while it is null.
        /// </summary>
        private Guid? _quoteId;
        /// <summary>
        /// Set by LoadQuoteDetailsAsync and read by every option handler and navigation helper,
        /// including callbacks that run after a picker closes.
        /// </summary>
        private Quote _quote;
        private readonly Services.IQuoteService _quoteService;
        private readonly IReportingService _reportingService;
        private readonly Services.IQuoteCommunicationTabService _quoteCommunicationTabService;
        private readonly Configuration _configuration;
        private readonly IViewFactory _viewFactory;
        private readonly Func<User> _getUser;
        private readonly IEmployeeService _employeeService;
        private readonly INetworkStatus _networkStatus;
        private readonly IPickerHelper _pickerHelper;
        private readonly ICustomerService _customerService;

        public QuoteDetailsViewDriver(IQuoteDetailsView view, QuoteDetailsViewParam param, 
            IReportingService reportingService, Services.IQuoteService quoteService, Configuration configuration, 
            Services.IQuoteCommunicationTabService quoteCommunicationTabService, Func<User> user, IEmployeeService employeeService, 
            INetworkStatus networkStatus, IViewFactory viewFactory, IPickerHelper pickerHelper, ICustomerService customerService)
        {
            _param = param;
            _reportingService = reportingService;
            _quoteService = quoteService;
            _configuration = configuration;
            _quoteCommunicationTabService = quoteCommunicationTabService;
            _viewFactory = viewFactory;
            _getUser = user;
            _employeeService = employeeService;
            _networkStatus = networkStatus;
            _pickerHelper = pickerHelper;
            _customerService = customerService;
            SetView(view);
        }

        protected override async System.Threading.Tasks.Task OnViewAppearedAsync(IQuoteDetailsView view)
        {
            await base.OnViewAppearedAsync(view);
            _onViewPdfTapped?.Dispose();
            _onViewPdfTapped = view.OnViewPdfTapped.Subscribe(OnViewPdfTapped);
            _onQuoteOptionsTapped?.Dispose();
            _onQuoteOptionsTapped = view.OnOptionsTapped.Subscribe(OnOptionsTapped);
            _onQuoteOptionValueTapped?.Dispose();
            _onQuoteOptionValueTapped = view.OnOptionsValueTapped.Subscribe(OnQuoteOptionValueTapped);
            // A non-default id stored here makes a QuoteCommunicationIndexViewDriver using this
            // service select the tab carrying that id.
            _quoteCommunicationTabService.SetCurrentTabId(_param.SelectedTabId);
            await LoadQuoteDetailsAsync();
        }


        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _onViewPdfTapped?.Dispose();
            _onViewPdfTapped = null;
            _onQuoteOptionsTapped?.Dispose();
            _onQuoteOptionsTapped = null;
            _onQuoteOptionValueTapped?.Dispose();
            _onQuoteOptionValueTapped = null;
            // Resets the tab index to 0, the Summary order key in QuoteCommunicationModel, so a
            // later appearance selects by that key unless a tab id overrides it.
            _quoteCommunicationTabService.SetCurrentTab(0);
        }

        private void OnViewPdfTapped(object sender)
        {
            if (!_quoteId.HasValue)
                return;

            var apiBaseRoute = _configuration.Environment.ApiBaseRoute;
            // A new Guid on each tap gives every PDF route a different Rid, so two taps on the
            // same quote produce two different URLs.
            var randomString = Guid.NewGuid().ToString();

            // The quote Guid and Download=true go into the query; the view receives the full route
            // and handles the display.
            var pdfRoute = $"{apiBaseRoute}/Payments/PdfQuote?QuoteId={_quoteId}&Download=true&Rid={randomString}";
            View?.DisplayPDF(pdfRoute);
        }

        private async System.Threading.Tasks.Task LoadQuoteDetailsAsync()
        {
            try
            {
                // Permissions load first, so the option button can be shown even if the quote then
                // fails to load and the screen is popped.
                var employee = await _employeeService.GetEmployeeAsync(_employeeService.User.EmployeeId);
                if (employee.Permissions?.EditQuotes == true)
                {
                    View?.ShowOptionButton(true);
                }

                // The service call is started on the thread pool and awaited; a null result and a
                // thrown exception both end with the same message and a pop.
                _quote = await System.Threading.Tasks.Task.Run(() => _quoteService.GetServerQuoteAsync(_param.LocalQuoteId));

                if (_quote == null)
                {
                    View?.ShowMessage(LocalizedStrings.SorryAnErrorOccurredWhileLoadingTheQuote);
                    View?.PopView();
                    return;
                }

                _quoteId = _quote.QuoteId;

                View?.SetQuoteDetails(_quote);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);

                View?.ShowMessage(LocalizedStrings.SorryAnErrorOccurredWhileLoadingTheQuote);
                View?.PopView();
            }
        }

        private void OnOptionsTapped(object obj)
        {
            // The option list is fixed; permission and network checks happen only after an option
            // is chosen.
            var options = new List<QuoteDetailsOptions> { QuoteDetailsOptions.UpdateStatus, QuoteDetailsOptions.SendQuote, QuoteDetailsOptions.CreateJob, QuoteDetailsOptions.EditQuote };

            View?.ShowQuoteOptions(_param.LocalQuoteId, options);
        }

        private void OnQuoteOptionValueTapped(QuoteDetailsOptions option)
        {
            var user = _getUser();

            // Users who are not authenticated get no response to any option.
            if (!(user is AuthenticatedUser authorizedUser)) return;

            switch (option)
            {
                case QuoteDetailsOptions.UpdateStatus:

                    // Nothing happens until the quote has loaded.
                    if (_quote == null)
                        break;

                    // A quote without a customer opens the customer picker first; once the picked
                    // item resolves to a local customer, that customer is saved on the quote, the
                    // picker is popped and the status picker is opened.
                    if (_quote.Customer == null)
                    {
                        var statusCustomerParam = new CustomerPickerParam(
                            async () => await _pickerHelper.GetCustomerItems(true, PickerType.CustomerPicker),
                            async (CustomerPickerItem item) =>
                            {
                                // The picked item's server id is looked up locally; if no customer
                                // is found, the picker stays open and the quote is unchanged.
                                var customer = _customerService.GetCustomerByServerId(item.Customer.CustomerId.Value);
                                if (customer != null)
                                {
                                    await _quoteService.SaveQuoteCustomer(_quote, customer);
                                    View?.PopView();
                                    NavigateToQuoteStage();
                                }
                            },
                            null,
                            async () =>
                            {
                                await _customerService.SendCustomers();
                                return await _customerService.SyncCustomers();
                            },
                            true, _employeeService.User.Permissions.EditCustomers, string.Empty, PickerType.CustomerPicker);

                        var statusCustomerView = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(statusCustomerParam);
                        View?.NavigateToView(statusCustomerView, "CustomerPicker", LocalizedStrings.Customers);
                        break;
                    }

                    NavigateToQuoteStage();
                    break;

                case QuoteDetailsOptions.CreateJob:

                    _reportingService.Event("Create Job From Quote Tapped");

                    // Creating a job needs the network; when offline it shows an error and does
                    // not navigate.
                    if (!_networkStatus.GetInternetReachability())
                    {
                        View?.OnError(LocalizedStrings.NoNetworkAvailable);
                        break;
                    }

                    // The job add view is seeded with this quote, a default Job and a null id.
                    var createJobViewParam = new JobTaskAddViewParam(_quote, default(Job), default(int?));
                    var createJobView = _viewFactory.GetView<IJobAddView>(createJobViewParam);
                    View?.NavigateToView(createJobView, "JobAddView", LocalizedStrings.Customers);

                    break;

                case QuoteDetailsOptions.SendQuote:

                    _reportingService.Event("Send Quote Tapped");

                    if (!_networkStatus.GetInternetReachability())
                    {
                        View?.OnError(LocalizedStrings.NoNetworkAvailable);
                        break;
                    }

                    // This is the same customer-first flow as the status update, but it ends in
                    // the send view.
                    if (_quote.Customer == null)
                    {
                        var sendCustomerParam = new CustomerPickerParam(
                            async () => await _pickerHelper.GetCustomerItems(true, PickerType.CustomerPicker),
                            async (CustomerPickerItem item) =>
                            {
                                var customer = _customerService.GetCustomerByServerId(item.Customer.CustomerId.Value);
                                if (customer != null)
                                {
                                    await _quoteService.SaveQuoteCustomer(_quote, customer);
                                    View?.PopView();
                                    NavigateToQuoteSend();
                                }
                            },
                            null,
                            async () =>
                            {
                                await _customerService.SendCustomers();
                                return await _customerService.SyncCustomers();
                            },
                            true, _employeeService.User.Permissions.EditCustomers, string.Empty, PickerType.CustomerPicker);

                        var sendCustomerView = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(sendCustomerParam);
                        View?.NavigateToView(sendCustomerView, "CustomerPicker", LocalizedStrings.Customers);
                        break;
                    }

                    NavigateToQuoteSend();
                    break;

                case QuoteDetailsOptions.EditQuote:

                    _reportingService.Event("Edit Quote from quote details tapped.");

                    // Checks run in order: permission, then tax or discount, then network; for
                    // example, a permitted user on a quote with TaxTotal 5 sees the UnableToEdit
                    // alert even while offline.
                    if (!_employeeService.User.Permissions.EditQuotes)
                    {
                        View?.ShowAlert(LocalizedStrings.PermissionDenied, LocalizedStrings.YouDoNotHavePermissionToMakeChangesThisIsSetByYourEmployerOrEmployeeAdminAndCannotBeChangedHere);
                    }
                    else if (_quote.TaxTotal != 0 || _quote.Discount != 0)
                    {
                        View?.ShowAlert(LocalizedStrings.UnableToEdit, LocalizedStrings.QuotesWithTaxesOrADiscountCannotBeEditedFromTheMobileAppPleaseEditThisQuoteFromTheWeb);
                    }
                    else if (!_networkStatus.GetInternetReachability())
                    {
                        View?.OnError(LocalizedStrings.NoNetworkAvailable);
                    }
                    else
                    {
                        var editParam = new QuoteAddEditViewParam(_quote, false, false);
                        var view = _viewFactory.GetView<IQuoteAddEditView>(editParam);
                        View?.NavigateToView(view, "quote_add_edit", LocalizedStrings.EditQuote);
                    }
                    break;
            }
        }

        /// <summary>
        /// Logs the event on every call, including the call made after customer selection; the
        /// picker's callback saves the status of the _quote held here and reports the outcome
        /// through ShowMessage.
        /// </summary>
        private void NavigateToQuoteStage()
        {
            _reportingService.Event("Update Quote Status Tapped");
            var statusParam = new QuoteStatusPickerParam(async (Quote updatedState) =>
            {
                var success = await _quoteService.SaveQuoteStatus(_quote);

                if (success)
                {
                    View?.ShowMessage(LocalizedStrings.StatusChangedSuccessfully);
                }
                else
                {
                    View?.ShowMessage(LocalizedStrings.StatusChangeUnsuccessful);
                }
            }, _quote);

            var view = _viewFactory.GetView<IQuotesStatusPickerView>(statusParam);
            View?.NavigateToView(view, "QuoteStage", LocalizedStrings.SelectAStatus);
        }

        private void NavigateToQuoteSend()
        {
            // The send view receives the driver's current _quote, including a customer that was
            // just saved.
            var quoteSendParam = new QuoteSendParam(_quote);
            var quoteSendView = _viewFactory.GetView<IQuoteSendView>(quoteSendParam);
            View?.NavigateToView(quoteSendView, "QuoteSend", LocalizedStrings.SendQuote);
        }
    }
}
