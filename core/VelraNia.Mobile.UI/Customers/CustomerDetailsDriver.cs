/*
 * Drives the customer details card. It loads a customer from the local store, by local id when one
 * is given and otherwise by server id. It then fills the view with the name, company website and
 * phone, notes and a multi-line address, geocodes the address to enable directions, and shows
 * whether the user follows the customer. OnViewReady wires up the view's taps and service streams,
 * and OnViewCompleted disposes of them and clears their fields. OnViewAppearedAsync checks the
 * signed-in user, loads the customer and reloads it when a push event names this customer's server
 * id. Choosing a job and task in the communication view leads to ClockIn, which uses the employee
 * state captured from the time clock's context events.
 */
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Comments.Models;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Customers
{
    /// <summary>
    /// View driver for customer details card
    /// </summary>
    /// <seealso cref="VelraNia.Mobile.Drivers.ViewDriver{VelraNia.Mobile.UI.Customers.ICustomerDetails}" />
    public class CustomerDetailsViewDriver : ViewDriver<ICustomerDetails>
    {
        private readonly ICustomerService _customerService;
        private readonly IGeocoder _geocoder;
        private readonly INavigationService _navigationService;
        private readonly ICommentService _commentService;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Holds the server id (CustomerId), which is null for a customer that has never synced,
        /// and the optional local id; several handlers branch on whether the server id has a value.
        /// </summary>
        private readonly CustomerDetailsViewParam _customerParamz;
        private readonly ICommunicationTabService _communicationTabService;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly IAttestationHelper _attestationHelper;
        private readonly ITimeClock _timeClock;
        private readonly IEmployeeService _employeeService;
        private readonly INetworkStatus _networkStatus;
        /// <summary>
        /// Null when getUser returns something other than an AuthenticatedUser; OnViewAppearedAsync
        /// and OnEmployeeStateChanged treat that the same as a user who is not signed in.
        /// </summary>
        private readonly AuthenticatedUser _user;
        private readonly IViewFactory _viewFactory;
        private readonly IPushObjectEventNotification _pushObjectEventObservable;

        // Used to dispose of UIAction subscriptions when the view is no longer used
        private IDisposable _onViewMapTapped;
        private IDisposable _onBackTapped;
        private IDisposable _followTapped;
        private IDisposable _addContactTapped;
        private IDisposable _tabTapped;
        private IDisposable _uploadCompleteObs;
        private IDisposable _onEditCustomerTapped;
        private IDisposable _onCreateJobTapped;
        private IDisposable _timeClockDisposable;
        private IDisposable _optionsMenuReady;
        private IDisposable _onCreateQuoteTapped;
        private IDisposable _pushObjectEventObs;
        /// <summary>
        /// Set only when geocoding returns exactly one match; OnViewMapTapped does nothing while it
        /// is null.
        /// </summary>
        private GeocodeResult _selectedLocation;
        /// <summary>
        /// Set together with _task by the job details TaskSelected callback, just before ClockIn
        /// reads both.
        /// </summary>
        private Job _job;
        private TaskCode _task;
        /// <summary>
        /// The latest state for this user from the time clock's context events; it stays null until
        /// a matching event arrives.
        /// </summary>
        private EmployeeState _currentEmployeeState;
        /// <summary>
        /// Assigned in OnViewAppearedAsync and on matching push events; the follow, add contact,
        /// edit and create quote handlers read its members.
        /// </summary>
        private Customer _customer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerDetailsViewDriver" /> class.
        /// </summary>
        /// <param name="paramz">The parameters associated with this view.</param>
        /// <param name="view">The view.</param>
        /// <param name="customerService">The customer service.</param>
        /// <param name="geocoder">The geocoder.</param>
        /// <param name="reporting">The reporting.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="commentService">The comment service.</param>
        /// <param name="getUser">The function for retrieving the user.</param>
        /// <param name="attachmentService">The attachment service.</param>
        /// <param name="communicationTabService">The communication tab service.</param>
        /// <param name="attestationHelper">The attestation helper.</param>
        /// <param name="timeClock">The time clock.</param>
        /// <param name="employeeService">The employee service.</param>
        /// <param name="networkStatus">The network status.</param>
        public CustomerDetailsViewDriver(
            CustomerDetailsViewParam paramz,
            ICustomerDetails view,
            ICustomerService customerService,
            IGeocoder geocoder,
            IReportingService reporting,
            INavigationService navigationService,
            ICommentService commentService,
            Func<Domain.Authentication.User> getUser,
            IAttachmentServiceV2 attachmentService,
            ICommunicationTabService communicationTabService,
            IAttestationHelper attestationHelper,
            ITimeClock timeClock,
            IEmployeeService employeeService,
            INetworkStatus networkStatus,
            IViewFactory viewFactory,
            IPushObjectEventNotification pushObjectEventObservable)
        {
            _customerParamz = paramz;
            _customerService = customerService;
            _geocoder = geocoder;
            _reportingService = reporting;
            _navigationService = navigationService;
            _commentService = commentService;
            _communicationTabService = communicationTabService;
            _attachmentService = attachmentService;
            _attestationHelper = attestationHelper;
            _timeClock = timeClock;
            _employeeService = employeeService;
            _networkStatus = networkStatus;
            _viewFactory = viewFactory;
            _pushObjectEventObservable = pushObjectEventObservable;
            // The as cast yields null instead of throwing when the returned user is not an
            // AuthenticatedUser.
            _user = getUser() as AuthenticatedUser;

            // Selects the starting communication tab from the parameter; OnViewCompleted later
            // sets the tab back with SetCurrentTab(0).
            _communicationTabService.SetCurrentTabId(_customerParamz.SelectedTabId);

            SetView(view);
        }

        protected override void OnViewReady(ICustomerDetails view)
        {
            // Each subscription below is created only while its field is null, so a second
            // OnViewReady before OnViewCompleted does not subscribe twice.
            if (_optionsMenuReady == null)
            {
                _optionsMenuReady = view.OptionsMenuReady
                    .Subscribe(OnOptionsMenuReady);
            }
            if (_uploadCompleteObs == null)
            {
                _uploadCompleteObs = _attachmentService.UploadComplete.Subscribe(OnUploadComplete);
            }
            if (_tabTapped == null)
            {
                _tabTapped = _communicationTabService.TabTapped
                .Subscribe(OnTabTapped);
            }
            if (_onViewMapTapped == null)
            {
                _onViewMapTapped = view.OnViewMapTapped
                .Subscribe(OnViewMapTapped);
            }
            if (_onBackTapped == null)
            {
                _onBackTapped = view.OnBackTapped
                .Subscribe(OnBackTapped);
            }
            if (_followTapped == null)
            {
                _followTapped = view.OnFollowTapped
                .Subscribe(async _ =>
                {
                    // Following is keyed by the server id, so a customer created offline gets a
                    // message instead until it has synced.
                    if (_customer.CustomerId != null)
                    {
                        await OnFollowTapped();
                    }
                    else
                    {
                        view.ShowMessage(LocalizedStrings.CustomerMustBeSyncedBeforeFollowing);
                    }
                });
            }
            if (_addContactTapped == null)
            {
                _addContactTapped = view.OnAddContactTapped
                    .Subscribe(_ =>
                    {
                        // Passes the local id, which exists even before the customer has a server
                        // id.
                        OnAddContactTapped(_customer.Id);
                    });
            }

            if (_onEditCustomerTapped == null)
            {
                _onEditCustomerTapped = view.OnEditCustomerTapped
                    .Subscribe(OnEditCustomerTapped);
            }

            if (_onCreateJobTapped == null)
            {
                _onCreateJobTapped = view.OnCreateJobTapped
                    .Subscribe(OnCreateJobTapped);
            }

            if (_onCreateQuoteTapped == null)
            {
                _onCreateQuoteTapped = view.OnCreateQuoteTapped
                    .Subscribe(OnCreateQuoteTapped);
            }

            // An upload started earlier may still be running; OnUploadComplete hides this dialog
            // when the service reports completion.
            if (_attachmentService.UploadInProgress)
            {
                View.ShowLoadingDialog(LocalizedStrings.LoadingAttachmentsDotDotDot);
            }

            // The context event state is reset before subscribing, and OnEmployeeStateChanged
            // keeps only this user's entry from each event.
            _timeClock.ResetContextEventState();
            _timeClockDisposable = _timeClock.ContextEvent
                .Subscribe(OnEmployeeStateChanged);

            _reportingService.Event("Customer Card Viewed");
        }

        /// <summary>
        /// Runs when the view appears
        /// </summary>
        protected override async Task OnViewAppearedAsync(ICustomerDetails view)
        {
            // Without an authenticated user, no customer is loaded and neither the push
            // subscription nor SetDefaults runs.
            if (_user == null || !_user.IsAuthenticated)
            {
                View.OnError(LocalizedStrings.SorryYourLoginSessionIsNoLongerValidPleaseLogOutAndLogInAgain);
                return;
            }

            // Must complete first, because both the push handler and SetDefaults read _customer.
            await GetCustomerFromLocalOrServer();

            // Drops the subscription from a previous appearance, so only one push handler is
            // active at a time.
            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = _pushObjectEventObservable.Queue
                .Subscribe(async state =>
                {
                    // Only events for this customer's server id trigger a reload; a customer
                    // without a server id ignores all of them.
                    if (_customer.CustomerId.HasValue && state.IsType(MobileAppObjectSyncType.Customer, _customer.CustomerId.Value))
                    {
                        await GetCustomerFromLocalOrServer();
                        await SetDefaults(_customer);
                    }
                });

            await SetDefaults(_customer);
        }

        /// <summary>
        /// Runs when you leave the view
        /// </summary>
        protected override void OnViewCompleted()
        {
            // Only dispose of the UIAction subscriptions since we aren't necessarily done with
            // everything that is subscribing to services
            _onViewMapTapped?.Dispose();
            _onViewMapTapped = null;
            _onBackTapped?.Dispose();
            _onBackTapped = null;
            _followTapped?.Dispose();
            _followTapped = null;
            _tabTapped?.Dispose();
            _tabTapped = null;
            _uploadCompleteObs?.Dispose();
            _uploadCompleteObs = null;
            _addContactTapped?.Dispose();
            _addContactTapped = null;
            _onEditCustomerTapped?.Dispose();
            _onEditCustomerTapped = null;
            _onCreateJobTapped?.Dispose();
            _onCreateJobTapped = null;
            _communicationTabService.SetCurrentTab(0); // Set back to the default tab
            _timeClockDisposable?.Dispose();
            _timeClockDisposable = null;
            _optionsMenuReady?.Dispose();
            _optionsMenuReady = null;
            _onCreateQuoteTapped?.Dispose();
            _onCreateQuoteTapped = null;
            _pushObjectEventObs?.Dispose();
        }

        private void OnOptionsMenuReady(bool isReady)
        {
            if (isReady)
            {
                // The three permission flags control, in order, the add job, edit customer and
                // edit quote menu options.
                View?.ShowHideMenuOptions(_employeeService.User.Permissions.MobileJobAdd, _employeeService.User.Permissions.EditCustomers, _employeeService.User.Permissions.EditQuotes);

                // Marks a customer that has no server id as not synced.
                if (!_customerParamz.CustomerId.HasValue)
                {
                    View?.ShowNotSynced(true);
                }
            }
        }

        private void OnCreateJobTapped(object sender)
        {
            // The offline check comes first, so an unsynced customer viewed offline gets the
            // offline error rather than the not-synced indicator.
            if (!_networkStatus.GetInternetReachability())
            {
                View?.OnError(LocalizedStrings.CannotAddJobWhileOffline);
                return;
            }

            if (!_customerParamz.CustomerId.HasValue)
            {
                View?.ShowNotSynced(true);
                return;
            }

            // Job creation needs the server id, which the check above guarantees.
            View?.ShowCreateJob(_customerParamz.CustomerId.Value);
        }

        private void OnCreateQuoteTapped(object sender)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                View?.OnError(LocalizedStrings.CannotAddQuoteWhileOffline);
                return;
            }

            // The new quote carries both ids: CustomerId may be null for an unsynced customer,
            // while LocalCustomerId always comes from the loaded record.
            var quote = new Quote();
            quote.Reset();
            quote.Customer = _customer;
            quote.CustomerId = _customer.CustomerId;
            quote.LocalCustomerId = _customer.Id;

            var param = new QuoteAddEditViewParam(quote, false, true);
            var view = _viewFactory.GetView<IQuoteAddEditView>(param);
            View.NavigateToView(view, "quote_add_edit", LocalizedStrings.QuoteAdd);
        }

        private void OnEditCustomerTapped(object sender)
        {
            View?.ShowEditCustomer(new AddEditCustomerViewParam(_customer));
        }

        private void OnUploadComplete(object obj)
        {
            View?.HideLoadingDialog();
        }

        private void OnTabTapped(int tabIndex)
        {
            // Shows the button container on every tab except index 0.
            View.ShowButtonContainer(tabIndex != 0);
        }

        /// <summary>
        /// Sets up the view defaults for customer details.
        /// </summary>
        private async Task SetDefaults(Customer customer)
        {
            View?.SetLogo(customer.Type);

            var name = customer?.CustomerName ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(name))
            {
                View?.SetNameTitle(name);
            }
            // The website and phone are shown only for Company customers; notes are shown for
            // every type.
            if (customer.Type == CustomerType.Company && !string.IsNullOrWhiteSpace(customer.WebSite))
            {
                View?.SetWebsite(customer.WebSite);
            }
            if (customer.Type == CustomerType.Company && !string.IsNullOrWhiteSpace(customer.Phone))
            {
                View?.SetPhoneNumber(customer.Phone);
            }
            if (!string.IsNullOrWhiteSpace(customer.Notes))
            {
                View?.SetNotes(customer.Notes);
            }

            // Joins the non-blank parts with newlines. For example, street "12 Main St",
            // CityStateZip "Town, ST 12345" and no country give "12 Main St\nTown, ST 12345". With
            // a blank street the text begins with "\n".
            var addressSB = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(customer.StreetDisplay))
            {
                addressSB.Append(customer.StreetDisplay);
            }
            if (!string.IsNullOrWhiteSpace(customer.CityStateZip))
            {
                addressSB.Append($"\n{customer.CityStateZip}");
            }
            if (!string.IsNullOrWhiteSpace(customer.Country))
            {
                addressSB.Append($"\n{customer.Country}");
            }

            if (addressSB.Length > 0)
            {
                View?.SetAddress(addressSB.ToString());
            }

            // Runs before the geocoding await, so the communication view is not held up by the
            // lookup.
            SetupJobDetails();

            // Start geolocation lookup
            try
            {
                if (!string.IsNullOrWhiteSpace(customer.Address))
                {
                    // The lookup uses the full Address field and runs on a thread-pool thread
                    // through Task.Run.
                    var addresses = await Task.Run(async () => await _geocoder.GetLatLonFromAddress(customer.Address));

                    // Only update map if there are results
                    if (!addresses.IsNullOrEmpty())
                    {
                        // With several matches the map button is still enabled, but
                        // _selectedLocation is not updated.
                        if (addresses.Count() == 1)
                        {
                            _selectedLocation = addresses.ElementAt(0);
                        }

                        View?.SetOnViewMapEnabled(true);
                    }
                }
            }
            catch (GeocoderException ex)
            {
                // A geocoder failure gets a location-specific message, and any other exception
                // gets a generic one; both are reported, and the follow check below still runs.
                _reportingService.HandledException(ex);
                View?.OnError(LocalizedStrings.CannotDisplayTheJobLocationAtThisTimePleaseTryAgainLater);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View?.OnError(LocalizedStrings.SorrySomethingWentWrongPleaseTryAgainLater);
            }

            // Check for existing follows
            var following = false;
            // Without a server id the follow check is skipped and the button reads Follow.
            if (_customerParamz.CustomerId.HasValue)
            {
                following = await _commentService.CheckIfEntityFollowerExists(CommentAssociationType.Customer,
                    _customerParamz.CustomerId.Value, null, employeeId: _user.EmployeeId);
            }

            View?.UpdateFollowText(following ?
              LocalizedStrings.Unfollow
            : LocalizedStrings.Follow);
        }

        private void SetupJobDetails()
        {
            // Only customers with a server id get the communication view; the entity parameters
            // are keyed by that id.
            if (_customerParamz.CustomerId.HasValue)
            {
                // CommentId, when present, is passed through, and the local id goes in as
                // customerId.
                var commentsParam = new CommentEntityParams(
                    CommentAssociationType.Customer,
                    id: _customerParamz.CustomerId.Value,
                    commentId: _customerParamz.CommentId,
                    customerId: _customer.Id);

                // Selecting a job opens its details; selecting a task there stores that job and
                // task and then calls ClockIn.
                var jobParams = new JobEntityParams((jobPickerItem) =>
                {
                    var paramz = new JobDetailsViewParams(jobPickerItem.Job, true)
                    {
                        TaskSelected = async task =>
                        {
                            _job = jobPickerItem.Job;
                            _task = task;
                            await ClockIn();
                        }
                    };
                    View?.ShowJobDetails(paramz);
                });

                var contactParams = new ContactEntityParams(selectedContact =>
                {
                    View?.PushContactDetails(selectedContact.Contact.Id);
                });

                var quoteParams = new QuoteEntityParams((selectedQuote) =>
                {
                    var param = new QuoteDetailsViewParam(selectedQuote.Quote.Id);
                    View?.PushQuoteDetails(param);
                });

                var invoiceParams = new InvoiceEntityParams((invoice) =>
                {
                });

                // Hands the comments, job, contact, quote and invoice parameters to the
                // communication view together.
                var entityParams = new EntityParamsCollection(commentsParam, jobParams, contactParams, quoteParams, invoiceParams);
                View?.ShowCommunicationView(entityParams);
            }
        }

        private void OnEmployeeStateChanged(ContextEventPackage contextEvent)
        {
            // Events without a signed-in user, context or entry for this employee are ignored, and
            // the previous state is kept.
            if (_user == null || !_user.IsAuthenticated || contextEvent == null || contextEvent.Context == null || contextEvent.Context[_user.EmployeeId] == null)
            {
                return;
            }

            _currentEmployeeState = contextEvent.Context[_user.EmployeeId];
        }

        private async Task ClockIn()
        {
            try
            {
                // Check if trying to switch to the same job and task
                if (_currentEmployeeState is ClockEventEmployeeState
                    && (_currentEmployeeState as ClockEventEmployeeState).ClockEvent.JobId == _job.JobId
                    && (_currentEmployeeState as ClockEventEmployeeState).ClockEvent.TaskId == _task.TaskId)
                {
                    View.ShowWarning(LocalizedStrings.SwitchJobOrTask,
                        LocalizedStrings.YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch);
                    return;
                }

                // Check if any attestations need the employees attention for switch 
                var currentJobTaskState = _currentEmployeeState as ClockEventEmployeeState;
                // Attestation is checked only when the user is currently clocked in to a job. A
                // false result pops the view and skips the clock-in.
                if (currentJobTaskState != null)
                {
                    var attestationModel = await _attestationHelper.GetResponsesForSwitch(currentJobTaskState.ClockEvent, _job.JobId);
                    if (!attestationModel)
                    {
                        View?.PopView();
                        return;
                    }
                }

                View?.ShowLoading();

                // Clock in with that job
                await _timeClock.ClockIn(_user.EmployeeId, _job, _task, CSClockEventType.Mobile);

                View?.HideLoading();
                // After a successful clock-in the navigation returns to the root.
                View?.PopToRoot();
            }
            catch (Exception e)
            {
                // Any failure, including from the attestation check, hides the loading indicator
                // and shows the exception's message.
                View?.HideLoading();
                View?.OnError(e.Message);
            }
        }

        private void OnViewMapTapped(object sender)
        {
            if (_selectedLocation is null)
            {
                return;
            }

            _reportingService.Event("Get Directions Selected on Customer Card");

            // Navigation uses the geocoded address parts, not the customer's stored fields.
            _navigationService.OpenNavigation(new NavigationParameters()
            {
                City = _selectedLocation.City,
                Country = _selectedLocation.Country,
                PostalCode = _selectedLocation.Postal,
                State = _selectedLocation.State,
                Street = _selectedLocation.Street
            });
        }

        private void OnBackTapped(object obj)
        {
            View?.PopView();
        }

        private void OnAddContactTapped(int customerLocalId)
        {
            View?.ShowAddContact(customerLocalId);
        }

        private async Task GetCustomerFromLocalOrServer()
        {

            // If the incoming request was made from a push notification, it will be a server id instead of a local id.  In rare instances, the customer's local and server id's differ.
            // Therefore, we must check both the server and local incoming ids before returning.
            if (_customerParamz.LocalCustomerId.HasValue)
            {
                // The local id wins when both ids are set. With neither id set, CustomerId.Value
                // throws InvalidOperationException.
                _customer = _customerService.GetCustomerByLocalId(_customerParamz.LocalCustomerId.Value);
            }
            else
            {
                _customer = _customerService.GetCustomerByServerId(_customerParamz.CustomerId.Value);
            }
        }

        /// <summary>
        /// Toggles following. Task.Run returns (isFollowing, error). For example, if the user is
        /// not following and the add succeeds, the result (true, false) sets the button to Unfollow
        /// and shows Following. If the user is following and the delete fails, the result (true,
        /// true) shows an error.
        /// </summary>
        private async Task OnFollowTapped()
        {
            var (isFollowing, error) = await Task.Run(async () =>
            {
                try
                {
                    var following = await _commentService.CheckIfEntityFollowerExists(CommentAssociationType.Customer,
                        _customerParamz.CustomerId.Value, null, employeeId: _user.EmployeeId);

                    if (!following)
                    {
                        if (await _commentService.AddFollowerToEntity(
                        CommentAssociationType.Customer,
                        _customerParamz.CustomerId.Value, null,
                        employeeId: _user.EmployeeId))
                            return (true, false);
                        else
                            return (false, true);
                    }
                    else
                    {
                        if (await _commentService.DeleteFollowerFromEntity(
                            CommentAssociationType.Customer,
                            _customerParamz.CustomerId.Value, null,
                            employeeId: _user.EmployeeId) == false)
                            return (true, true);
                        else
                            return (false, false);
                    }
                }
                catch (Exception e)
                {
                    // The exception is shown and reported here, and returning error true also
                    // triggers the error branch below.
                    View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                    _reportingService.HandledException(e);
                    return (false, true);
                }
            });

            // The button text and message change only on success, so after a failure they keep
            // their previous value.
            if (!error)
            {
                View?.UpdateFollowText(isFollowing ?
                    LocalizedStrings.Unfollow
                    : LocalizedStrings.Follow);

                View?.ShowMessage(isFollowing ?
                  LocalizedStrings.Following
                  : LocalizedStrings.Unfollowed);
            }
            else
            {
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }
    }
}
