/*
 * Contract for the customer details screen. The view exposes taps for edit, create job, create
 * quote, view map, back, follow and add contact as observables, plus a bool for options menu
 * readiness. The driving code fills the name, a logo chosen by CustomerType, website, notes, phone
 * and address. It also toggles menu options, the button container and the not-synced marker, and
 * navigates to contact, job, quote, edit and communication screens. There are two loading APIs,
 * ShowLoadingDialog with a message and ShowLoading without one, and each has its own hide method.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Mobile.Views;
using System;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;

namespace VelraNia.Mobile.UI.Customers
{
    public interface ICustomerDetails : IView
    {
        public IObservable<bool> OptionsMenuReady { get; }

        public IObservable<object> OnEditCustomerTapped { get; }

        public IObservable<object> OnCreateJobTapped { get; }

        public IObservable<object> OnCreateQuoteTapped { get; }

        public IObservable<object> OnViewMapTapped { get; }

        public IObservable<object> OnBackTapped { get; }

        public IObservable<object> OnFollowTapped { get; }
        
        public IObservable<object> OnAddContactTapped { get; }

        /// <summary>
        /// Takes three independent flags, one per menu entry.
        /// </summary>
        void ShowHideMenuOptions(bool showCreateJob, bool showEditCustomer, bool showCreateQuote);

        void SetNameTitle(string name);

        void SetLogo(CustomerType customerType);

        void SetWebsite(string website);

        void SetNotes(string notes);

        void SetPhoneNumber(string phoneNumber);

        void SetAddress(string address);

        void SetOnViewMapEnabled(bool isEnabled);

        void PopView();

        void ShowMessage(string message);

        void UpdateFollowText(string text);

        void ShowButtonContainer(bool show);

        void ShowLoadingDialog(string message);

        void HideLoadingDialog();

        void ShowAddContact(int customerId);

        void ShowCreateJob(int customerId);

        void ShowEditCustomer(AddEditCustomerViewParam customer);

        void ShowJobDetails(JobDetailsViewParams paramz);

        void ShowCommunicationView(EntityParamsCollection entityParams);

        /// <summary>
        /// The header comes first and the error text second.
        /// </summary>
        void ShowWarning(string switchErrorHeader, string switchJobTaskError);

        void ShowLoading();

        void HideLoading();

        void PopToRoot();

        void ShowNotSynced(bool show);

        void PushContactDetails(int contactId);

        void PushQuoteDetails(QuoteDetailsViewParam quoteDetailsParams);

        void NavigateToView(IView view, string tag, string title);
    }
}
