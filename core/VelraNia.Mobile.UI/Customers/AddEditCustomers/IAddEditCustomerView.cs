/*
 * Contract for the add and edit customer screen. The view emits cancel, save with a Customer,
 * customer type changes and a data-changed flag. The driving code answers with SetCustomer, the
 * individual or business layout, save button visibility, loading, messages and a discard-changes
 * alert.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Customers.AddEditCustomers
{
    public interface IAddEditCustomerView : IView
    {
        public IObservable<bool> CancelTapped { get; }

        public IObservable<Customer> SaveTapped { get; }

        public IObservable<CustomerType> CustomerTypeChanged { get; }

        public IObservable<bool> CustomerDataChanged { get; }    

        void SetCustomer(Customer customer);

        void PopView();

        /// <summary>
        /// The Action&lt;bool&gt; carries the user's choice from the alert.
        /// </summary>
        void ShowDiscardChangesAlert(string header, string body, string cancel,
            string ok, Action<bool> action);

        void ShowIndividualView();

        void ShowBusinessView();

        void ShowMessage(string message);

        /// <summary>
        /// The message defaults to null when omitted.
        /// </summary>
        void ShowLoading(string message = null);

        void HideLoading();

        void ShowSaveButton(bool show);
    }
}
