/*
 * Drives the add/edit customer screen. When the view is ready, it subscribes to the view's events
 * and prepares the customer. A new customer is a blank individual with one primary contact and an
 * empty mobile phone. An existing individual is given a trailing empty phone slot. The customer is
 * then shown in the right layout. Save validates the name, removes blank phones, saves through the
 * customer service, records recent activity and a reporting event, and pops the view. The shared
 * AddEditCustomerViewParam is changed in place: its Customer is replaced when one is created and
 * after a successful save.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.FileResolution;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.UI.Customers.AddEditCustomers
{
    public class AddEditCustomerViewDriver : ViewDriver<IAddEditCustomerView>
    {
        private readonly ICustomerService _customerService;
        private readonly IReportingService _reportingService;
        private readonly IRecentActivityService _recentActivityService;
        private readonly INetworkStatus _networkStatus;
        /// <summary>
        /// Subscription handles for the view's event streams; each is disposed and set to null in
        /// OnViewCompleted and replaced in OnViewReady.
        /// </summary>
        private IDisposable _cancelTapped;
        private IDisposable _saveTapped;
        private IDisposable _customerTypeChanged;
        private IDisposable _customerDataChanged;
        private readonly AddEditCustomerViewParam _addEditCustomerViewParam;

        public AddEditCustomerViewDriver(AddEditCustomerViewParam paramz, IAddEditCustomerView view,
            ICustomerService customerService, IReportingService reportingService,
            IRecentActivityService recentActivityService, INetworkStatus networkStatus)
        {
            _addEditCustomerViewParam = paramz;
            _customerService = customerService;
            _reportingService = reportingService;
            _recentActivityService = recentActivityService;
            _networkStatus = networkStatus;
            SetView(view);
        }

        protected override void OnViewReady(IAddEditCustomerView view)
        {
            // Disposing the previous subscription before subscribing again means a repeated
            // OnViewReady doesn't stack duplicate handlers on the same stream.
            _cancelTapped?.Dispose();
            _cancelTapped = view.CancelTapped.Subscribe(OnCancelTapped);

            _saveTapped?.Dispose();
            _saveTapped = view.SaveTapped.Subscribe(async (customer) => await OnSaveTapped(customer));

            _customerTypeChanged?.Dispose();
            _customerTypeChanged = view.CustomerTypeChanged.Subscribe(CustomerTypeChanged);

            _customerDataChanged?.Dispose();
            _customerDataChanged = view.CustomerDataChanged.Subscribe(OnCustomerDataChanged);

            // A null Customer means create mode, so a fresh individual customer is built and
            // stored back into the shared param.
            if (_addEditCustomerViewParam.Customer == null)
            {
                // The empty mobile phone gives the view one blank number field to fill in.
                var contact = new Contact
                {
                    IsPrimary = true,
                    Phones = new List<ContactPhone> { new ContactPhone { Type = ContactPhoneType.Mobile } }


                };
                // The customer points at its single contact through both contact ids, which is how
                // save validation later finds the first name.
                _addEditCustomerViewParam.Customer = new Customer
                {

                    Type = CustomerType.Individual,
                    Contacts = new List<Contact> { contact },
                    IndividualContactId = contact.Id,
                    ServerIndividualContactId = contact.ContactId,
                    IsActive = true
                };
            }
            else
            {
                // In edit mode, blank phones are dropped from the individual contact and one empty
                // mobile is appended. For example, numbers ["555", " "] become ["555"], then
                // ["555", empty], so exactly one blank entry slot remains.
                if(_addEditCustomerViewParam.Customer.Type == CustomerType.Individual)
                {
                    if (_addEditCustomerViewParam.Customer.IndividualContactId.HasValue)
                    {
                        var id = _addEditCustomerViewParam.Customer.IndividualContactId.Value;
                        var contact = _addEditCustomerViewParam.Customer.Contacts.FirstOrDefault(a => id == a.Id);
                        if (contact != null)
                        {
                            contact.Phones = contact.Phones.Where(a=>!string.IsNullOrWhiteSpace(a.Number)).ToList();
                            contact.Phones.Add(new ContactPhone { Type = ContactPhoneType.Mobile });
                        }
                    }
                }
            }

            View?.SetCustomer(_addEditCustomerViewParam.Customer);

            // Any type other than Individual gets the business layout.
            if (_addEditCustomerViewParam.Customer.Type == CustomerType.Individual)
            {
                View?.ShowIndividualView();
            }
            else
            {
                View?.ShowBusinessView();
            }

            
        }

        protected override void OnViewCompleted()
        {
            _cancelTapped?.Dispose();
            _cancelTapped = null;

            _saveTapped?.Dispose();
            _saveTapped = null;

            _customerTypeChanged?.Dispose();
            _customerTypeChanged = null;

            _customerDataChanged?.Dispose();
            _customerDataChanged = null;
        }

        /// <summary>
        /// When showDiscardAlert is false, the view is popped at once with no prompt; otherwise the
        /// user is asked and DialogResult decides.
        /// </summary>
        private void OnCancelTapped(bool showDiscardAlert)
        {
            if (!showDiscardAlert)
            {
                PopTheView();
                return;
            }

            View.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges,
                LocalizedStrings.AreYourSureYouWantToDiscardYourChanges, LocalizedStrings.Discard,
                LocalizedStrings.KeepEditing, DialogResult);
        }

        /// <summary>
        /// The view is popped only when the user chose to discard; choosing to keep editing leaves
        /// the screen as it is.
        /// </summary>
        private void DialogResult(bool keepEditing)
        {
            if (!keepEditing)
            {
                PopTheView();
            }
        }

        /// <summary>
        /// A Company needs a non-blank BusinessName. An Individual needs the contact named by
        /// IndividualContactId to have a non-blank first name. Other types skip validation. A
        /// failed check shows an error and returns without saving.
        /// </summary>
        private async Task OnSaveTapped(Customer customer)
        {
            
            if (customer.Type == CustomerType.Company)
            {
                if (string.IsNullOrWhiteSpace(customer.BusinessName))
                {
                    View.OnError(LocalizedStrings.UnableToSaveCompanyWithoutAName);
                    return;
                }
            }
            else if (customer.Type == CustomerType.Individual)
            {
                var hasName = false;
                if (customer.IndividualContactId.HasValue)
                {
                    var id = customer.IndividualContactId.Value;
                    var contact = customer.Contacts.FirstOrDefault(a=>a.Id == id);
                    if (contact != null)
                    {
                        if (!string.IsNullOrWhiteSpace(contact.FirstName))
                        {
                            hasName = true;
                        }
                    }
                    
                }

                if (!hasName)
                {
                    View.OnError( LocalizedStrings.UnableToSaveCustomerWithoutAFirstName);
                    return;
                }
            }

            // Every contact loses its blank phones, including the empty slot added on load, so
            // only entered numbers reach the service.
            foreach (var contact in customer.Contacts)
            {
                contact.Phones = contact.Phones.Where(a => !string.IsNullOrWhiteSpace(a.Number)).ToList();
            }

            await OnSaveAsync(customer);
        }

        private async Task OnSaveAsync(Customer customer)
        {
            try
            {
                View?.ShowLoading(LocalizedStrings.SavingCustomer);
                // An Id of 0 is treated as a customer not yet saved. The flag is read before the
                // save call so the event reports Add or Edit as it was on entry.
                var isEdit = customer.Id != 0;
                var success = await _customerService.SaveCustomer(customer);
                if (success)
                {
                    View?.ShowMessage(LocalizedStrings.CustomerSavedSuccessfully);
                    // The saved customer is stored back into the shared param so it holds the
                    // latest version.
                    _addEditCustomerViewParam.Customer = customer;
                    // The customer's Id, read after saving, is recorded as recently viewed.
                    await _recentActivityService.SetRecentlyViewed(RecentActivityAssociationType.Customer,
                        new[] { customer.Id });
                    var networkStatus = _networkStatus.GetInternetReachability() ? "online" : "offline";

                    _reportingService.Event("Customer Changed",new Dictionary<string, string>
                    {
                        {"Type",isEdit ? "Edit":"Add"},{"Network Status",networkStatus}
                    });
                    // The view closes only on success; a false result keeps it open with an error
                    // so the user can retry.
                    View?.PopView();
                }
                else
                {
                    View?.OnError(
                        LocalizedStrings.SorryFailedToSaveTheCustomerPleaseTryAgain);
                }

                // Loading is hidden on both result branches. The catch path hides it too and
                // reports the exception instead of rethrowing.
                View?.HideLoading();
            }
            catch (Exception e)
            {
                View?.OnError(
                    LocalizedStrings.SorryFailedToSaveTheCustomerPleaseTryAgain);
                View?.HideLoading();
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Applies the same rule as the initial layout: Individual shows the individual view, and
        /// any other type shows the business view.
        /// </summary>
        private void CustomerTypeChanged(CustomerType customerType)
        {
            if (customerType == CustomerType.Individual)
            {
                View.ShowIndividualView();
            }
            else
            {
                View.ShowBusinessView();
            }
        }

        private void PopTheView()
        {
            View?.PopView();
        }

        private void OnCustomerDataChanged(bool hasChanged)
        {
            // The save button is shown only while the view reports unsaved changes.
            View.ShowSaveButton(hasChanged);
        }
    }

    /// <summary>
    /// Passed in when the add/edit customer driver is resolved; a null Customer selects create
    /// mode.
    /// </summary>
    public class AddEditCustomerViewParam
    {
        public Customer Customer { get; set; }

        public AddEditCustomerViewParam(Customer customer)
        {
            Customer = customer;
        }
    }
}
