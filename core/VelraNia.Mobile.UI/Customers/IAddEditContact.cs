/*
 * Contract for adding or editing a customer's contact. The view emits cancel, save with a Contact,
 * and name changes. It receives the customer and contact, visibility toggles for relationship, job
 * title and the save button, progress, messages and a discard alert.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Customers
{
    public interface IAddEditContact : IView
    {
        IObservable<bool> OnCancelTapped { get; }

        IObservable<Contact> OnSaveTapped { get; }

        IObservable<string> OnContactNameChanged { get; }

        void SetContactCustomer(Customer customer, Contact contact);

        void ShowRelationship(bool show);

        void ShowJobTitle(bool show);

        void ShowProgress();

        void HideProgress();

        void ShowSaveButton(bool show);

        void PopView();

        void ShowDiscardChangesAlert(string header, string body, string cancel,
            string ok, Action<bool> action);

        void ShowMessage(string message);
    }
}
