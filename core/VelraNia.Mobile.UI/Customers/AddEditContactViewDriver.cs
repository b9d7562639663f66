/*
 * Drives the add/edit contact screen for one customer. When the view appears, it subscribes once
 * each to the cancel, save and name-change streams, and OnViewCompleted disposes and clears those
 * subscriptions so the next appearance subscribes again. OnViewReady loads the customer, then
 * either loads the contact to edit or starts a new one, and hands both to the view with one blank
 * phone row for input. On save, blank phone rows are stripped and the email is checked. The
 * contact is then added to the customer's in-memory list unless an equal one is already there,
 * persisted through the customer service and optionally linked to a job. Every failure is routed
 * through ShowError.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.UI.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Customers
{
    public class AddEditContactViewDriver : ViewDriver<IAddEditContact>
    {
        private IDisposable _onBackTapped;
        private IDisposable _onContactNameChanged;
        private IDisposable _onSavedTapped;

        private readonly IReportingService _reportingService;
        private readonly ICustomerService _customerService;
        private readonly int _customerLocalId;
        /// <summary>
        /// Null when a new contact is being added; otherwise the contact to load for editing.
        /// </summary>
        private readonly int? _contactLocalId;
        /// <summary>
        /// When set, a successfully saved contact is also attached to this job.
        /// </summary>
        private readonly int? _localJobId;

        /// <summary>
        /// Loaded once in OnViewReady and reused by OnSaveTapped, which needs the customer's
        /// Contacts list.
        /// </summary>
        private Customer _customer;

        public AddEditContactViewDriver(AddEditContactViewParam paramz, IAddEditContact view, ICustomerService customerService,
            IReportingService reporting)
        {
            _customerLocalId = paramz.LocalCustomerId;
            _contactLocalId = paramz.LocalContactId;
            _localJobId = paramz.LocalJobId;
            _customerService = customerService;
            _reportingService = reporting;

            SetView(view);
        }


        protected override void OnViewAppeared(IAddEditContact view)
        {
            // The ?? keeps a repeated appearance from stacking a second subscription on the same
            // stream before OnViewCompleted clears it.
            _onBackTapped = _onBackTapped ?? view.OnCancelTapped.Subscribe(OnCancelTapped);

            // The async lambda is not awaited by the stream, so OnSaveTapped catches every
            // exception itself rather than letting it escape into the subscription.
            _onSavedTapped = _onSavedTapped ?? view.OnSaveTapped.Subscribe(async contact => await OnSaveTapped(contact));

            _onContactNameChanged = _onContactNameChanged ?? view.OnContactNameChanged.Subscribe(text => OnContactNameTextChanged(text));
        }

        protected override void OnViewReady(IAddEditContact view)
        {
            // Fetched only on the first ready call; later calls reuse the cached customer.
            if (_customer == null)
                _customer = _customerService.GetCustomerByLocalId(_customerLocalId);

            Contact contact = _contactLocalId.HasValue ? _customerService.GetContactByLocalId(_contactLocalId.Value) : null;

            // A new contact starts with a single empty Home phone so the form has one number slot
            // to fill.
            if (contact == null)
                contact = new Contact() { Phones = new List<ContactPhone>() { new ContactPhone { Type = ContactPhoneType.Home } } };
            else
            {
                // Existing blank numbers are dropped and exactly one empty Home row is appended,
                // e.g. [Home "", Work "123"] becomes [Work "123", Home ""].
                contact.Phones = contact.Phones.Where(a => !string.IsNullOrWhiteSpace(a.Number)).ToList();
                contact.Phones.Add(new ContactPhone { Type = ContactPhoneType.Home });
            }

            // Business customers show the job title field and Personal customers show the
            // relationship field; any other type shows neither.
            if (_customer.Type == CustomerType.Business)
                View?.ShowJobTitle(true);
            else if (_customer.Type == CustomerType.Personal)
                View?.ShowRelationship(true);

            View?.SetContactCustomer(_customer, contact);
        }

        protected override void OnViewCompleted()
        {
            _onBackTapped?.Dispose();
            _onBackTapped = null;

            _onSavedTapped?.Dispose();
            _onSavedTapped = null;

            _onContactNameChanged?.Dispose();
            _onContactNameChanged = null;
        }

        /// <summary>
        /// changesPending comes from the view; without pending changes the screen closes
        /// immediately, otherwise the alert callback closes it only when keepEditing is false.
        /// </summary>
        private void OnCancelTapped(bool changesPending)
        {
            if (changesPending)
            {
                View.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges, LocalizedStrings.AreYouSureYouWantToDiscardYourChanges, LocalizedStrings.Discard, LocalizedStrings.KeepEditing, keepEditing =>
                {
                    if (!keepEditing)
                        View?.PopView();
                });
            }
            else
                View?.PopView();
        }

        private async Task OnSaveTapped(Contact contact)
        {
            try
            {
                // Removes the empty row appended in OnViewReady, plus any other blank entries,
                // before validating and saving.
                contact.Phones = contact.Phones.Where(a => !string.IsNullOrWhiteSpace(a.Number)).ToList();
                // Throws before ShowProgress, so an invalid email shows the specific message
                // without the progress indicator having been raised.
                Validate(contact);

                View?.ShowProgress();

                // Every save, whether add or edit, is flagged as not yet synced before it is
                // persisted.
                contact.IsSynced = false;

                // A contact that AreDifferent reports as equal to one already in the list is not
                // added a second time.
                var existingContact = _customer.Contacts.FirstOrDefault(a => !a.AreDifferent(contact));
                if (existingContact == null)
                    _customer.Contacts.Add(contact);

                // A false result leaves the screen open with a generic error instead of popping.
                var result = await _customerService.AddContactToCustomer(_customer, contact);
                if (result)
                {
                    //if job is set then add contact to job
                    if (_localJobId.HasValue)
                        await _customerService.AddJobContact(contact.Id, _localJobId.Value);

                    // Reports a "Contact Changed" event whose Type value depends on whether an
                    // equal contact already existed.
                    _reportingService.Event("Contact Changed",
                        new Dictionary<string, string> { { "Type", existingContact == null ? "Edit" : "Add" } });
                    View?.ShowMessage(LocalizedStrings.ContactSuccessfullySaved);
                    View?.HideProgress();
                    View?.PopView();
                }
                else
                {
                    View?.OnError(LocalizedStrings.SorryUnableToSaveContactTryAgainLater);
                    View?.HideProgress();
                }
            }
            catch (InvalidEmailFormatException e)
            {
                // Raised only by Validate, so the user sees the email-specific message.
                ShowError(LocalizedStrings.InvalidEmailFormat, e);
            }
            catch (Exception e)
            {
                // Any other failure, including exceptions from the service calls, shows the
                // generic save error.
                ShowError(LocalizedStrings.SorryUnableToSaveContactTryAgainLater, e);
            }
        }

        /// <summary>
        /// Also hides progress, which matters when the failure happens after ShowProgress, and
        /// reports the exception as handled.
        /// </summary>
        private void ShowError(string errorMessage, Exception ex)
        {
            View?.OnError(errorMessage);
            View?.HideProgress();
            _reportingService.HandledException(ex);
        }

        /// <summary>
        /// Save is available only while the name contains a non-whitespace character, e.g. "  "
        /// hides it and "Al" shows it.
        /// </summary>
        private void OnContactNameTextChanged(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                View.ShowSaveButton(false);
            else
                View.ShowSaveButton(true);
        }

        /// <summary>
        /// An empty or whitespace email is accepted; only a non-blank email has to pass
        /// IsValidEmail.
        /// </summary>
        private void Validate(Contact contact)
        {
            if (!string.IsNullOrWhiteSpace(contact.Email) && !contact.Email.IsValidEmail())
                throw new InvalidEmailFormatException(LocalizedStrings.InvalidEmailFormat);
        }
    }
}
