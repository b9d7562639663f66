/*
 * Job add or edit screen that extends the shared add contract with JobModel. It adds customer
 * picker, edit and delete taps, customer display and placeholder toggles, loading of an existing
 * Job, a title, and a confirmation dialog for job changes.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.JobAndTask
{
    public interface IJobAddView : IJobTaskAddView<JobModel>, IView
    {
        public IObservable<object> DeleteCustomerTapped { get; }

        public IObservable<object> EditCustomerTapped { get; }

        public IObservable<object> CustomerPickerTapped { get; }

        void ShowCustomerPickerPlaceHolder(bool show);

        void ShowCustomerData(bool show, Customer customer);

        void PresentCustomerPicker(CustomerPickerParam paramz);

        void ShowEditCustomerView(Customer customer);

        void LoadJobDetails(Job job);

        void SetTitle(string title);
        
        void PresentEditCustomerLink(bool presentLink);

        /// <summary>
        /// A true value hides the button, the reverse of the Show methods.
        /// </summary>
        void HideRemoveCustomerButton(bool hideButton);

        /// <summary>
        /// The Action&lt;bool&gt; receives the user's answer.
        /// </summary>
        void ShowConfirmJobChangeDialog(string warningDialogTitle, string jobAddExistingAssociationWarningDescription, string cancelText, string okText, Action<bool> confirmationAction);
    }
}
