/*
 * Drives the read-only contact details screen. On every appearance it subscribes once each to the
 * view's button streams, then rebuilds the row list from the stored contact and its customer. Text
 * and call taps either act directly or open a phone-number bottom sheet. _onCallTextPressedStatus
 * remembers which action opened the sheet, so that the later OnPhoneNumberPressed knows whether to
 * text or to call. OnViewCompleted disposes and clears every subscription so the next appearance
 * starts fresh.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsViewDriver : ViewDriver<IContactDetails>
    {
        /// <summary>
        /// Records which button opened the phone-number bottom sheet, so that a later number pick
        /// knows what to do with it.
        /// </summary>
        public enum OnCallTextPressesStatus
        {
            None,
            Call,
            Text
        }

        private IDisposable _onCallPressed;
        private IDisposable _onPhoneNumberPressed;
        private IDisposable _onTextTapped;
        private IDisposable _onEmailTapped;
        private IDisposable _onBackTapped;
        private IDisposable _editContactTapped;
        private IDisposable _optionsMenuReady;

        private readonly ICustomerService _customerService;
        private readonly int _contactLocalId;
        private readonly IEmployeeService _employeeService;

        private Contact _primaryContact;
        private Customer _customer;

        /// <summary>
        /// Starts as None; set when the bottom sheet is shown and reset after each number pick.
        /// </summary>
        private OnCallTextPressesStatus _onCallTextPressedStatus;

        public ContactDetailsViewDriver(int contactLocalId, IContactDetails view, ICustomerService customerService,
            IEmployeeService employeeService)
        {
            _contactLocalId = contactLocalId;
            _customerService = customerService;
            _employeeService = employeeService;
            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(IContactDetails view)
        {
            _optionsMenuReady = _optionsMenuReady ?? view.OptionsMenuReady.Subscribe(OnOptionsMenuReady);

            _onCallPressed = _onCallPressed ?? view.OnCallPressed.Subscribe(OnCallTapped);
            _onPhoneNumberPressed = _onPhoneNumberPressed ?? view.OnPhoneNumberPressed.Subscribe(OnPhoneNumberPressed);
            _onTextTapped = _onTextTapped ?? view.OnTextTapped.Subscribe(OnTextTapped);
            _onEmailTapped = _onEmailTapped ?? view.OnEmailTapped.Subscribe(OnEmailTapped);
            _onBackTapped = _onBackTapped ?? view.OnBackTapped.Subscribe(OnBackTapped);
            _editContactTapped = _editContactTapped ?? view.OnEditContactTapped.Subscribe(_ => OnEditContactTapped(_contactLocalId));

            // Runs on every appearance, so the contact and customer are queried again, for example
            // after returning from the edit screen.
            await SetDefaults();
        }

        protected override void OnViewCompleted()
        {
            _onCallPressed?.Dispose();
            _onCallPressed = null;

            _onPhoneNumberPressed?.Dispose();
            _onPhoneNumberPressed = null;

            _onTextTapped?.Dispose();
            _onTextTapped = null;

            _onEmailTapped?.Dispose();
            _onEmailTapped = null;

            _onBackTapped?.Dispose();
            _onBackTapped = null;

            _editContactTapped?.Dispose();
            _editContactTapped = null;

            _optionsMenuReady?.Dispose();
            _optionsMenuReady = null;
        }

        /// <summary>
        /// Edit options are shown only when the current user can edit customers; an isReady of
        /// false does nothing.
        /// </summary>
        private void OnOptionsMenuReady(bool isReady)
        {
            if (isReady)
                View.ShowHideMenuOptions(_employeeService.User.Permissions.EditCustomers);
        }

        private async Task SetDefaults()
        {
            _primaryContact = _customerService.GetContactByLocalId(_contactLocalId);

            // The customer is looked up only when the contact exists; with no contact the list
            // stays empty.
            _customer = _primaryContact != null ? _customerService.GetCustomerByLocalId(_primaryContact.CustomerId) : null;

            List<ContactDetailsItem> viewModel = new List<ContactDetailsItem>();
            if (_primaryContact != null)
            {
                // Text needs a phone of type Mobile, while call needs any phone at all, so a
                // contact with only a Home number gets call but not text.
                var mobileNumber = _primaryContact.Phones?.FirstOrDefault(a => a.Type == ContactPhoneType.Mobile);
                var anyContact = !_primaryContact.Phones.IsNullOrEmpty();
                var textEnable = mobileNumber != null;
                // The business name appears only for Business customers; for other types an empty
                // string is passed.
                viewModel.Add(new ContactDetailsHeaderItem(_primaryContact.FullName, _primaryContact.Role,
                    _customer.Type == CustomerType.Business ? _customer.BusinessName : string.Empty,
                    _primaryContact.Email, textEnable, anyContact));

                if (!string.IsNullOrEmpty(_primaryContact.Notes))
                    viewModel.Add(new ContactDetailsNotesItem(_primaryContact.Notes));

                // One phone row is added per stored phone, in stored order.
                if (anyContact)
                    viewModel.AddRange(_primaryContact.Phones.Select(a => new ContactDetailsPhoneItem(a.Type, a.Number)));

                if (!string.IsNullOrEmpty(_primaryContact.Email))
                    viewModel.Add(new ContactDetailsEmailItem(_primaryContact.Email));
            }

            // An empty list is loaded when no contact matches the id.
            View?.LoadData(viewModel);
        }

        private void OnEmailTapped(object obj)
        {
            View.NavigateToEmailOptions(_primaryContact.Email);
        }

        /// <summary>
        /// E.g. Text with two mobile numbers sets the status to Text, and picking one then opens
        /// texting and resets it to None; a pick while the status is None does nothing.
        /// </summary>
        private void OnPhoneNumberPressed(string number)
        {
            if (_onCallTextPressedStatus == OnCallTextPressesStatus.Text)
                View?.NavigateToText(number);
            else if (_onCallTextPressedStatus == OnCallTextPressesStatus.Call)
                View?.NavigateToPhoneCall(number);

            _onCallTextPressedStatus = OnCallTextPressesStatus.None;
        }

        private void OnTextTapped(object obj)
        {
            var mobileNumbers = _primaryContact.Phones.Where(a => a.Type == ContactPhoneType.Mobile);
            // Zero mobile numbers show an error, exactly one texts it directly, and two or more
            // open a sheet limited to mobile numbers.
            if (mobileNumbers.IsNullOrEmpty())
                View?.OnError(LocalizedStrings.PhoneNumberOfTypeMobileNotFound);
            else if (mobileNumbers.Count() == 1)
                View.NavigateToText(mobileNumbers.First().Number);
            else
            {
                View?.ShowContactPhoneListBottomSheet(mobileNumbers);
                _onCallTextPressedStatus = OnCallTextPressesStatus.Text;
            }
        }

        private void OnCallTapped(object obj)
        {
            // Exactly one phone calls it directly; any other count opens the sheet with every
            // phone, not just mobile ones.
            if (_primaryContact.Phones.Count == 1)
                View.NavigateToPhoneCall(_primaryContact.Phones.First().Number);
            else
            {
                View?.ShowContactPhoneListBottomSheet(_primaryContact.Phones);
                _onCallTextPressedStatus = OnCallTextPressesStatus.Call;
            }
        }

        private void OnBackTapped(object obj)
        {
            View?.PopView();
        }

        private void OnEditContactTapped(int contactLocalId)
        {
            // Passes the customer's Id together with the contact's local id.
            View?.ShowEditContact(_customer.Id, contactLocalId);
        }
    }
}
