/*
 * Contract for a contact details screen. The view reports options menu readiness, back, edit,
 * call, text, email and phone-number presses. It is driven to load ContactDetailsItem rows, show a
 * bottom sheet of ContactPhone entries, start a call, text or email, open the edit screen by
 * customer and contact ids, or pop.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Customers
{
    public interface IContactDetails : IView
    {
        public IObservable<bool> OptionsMenuReady { get; }

        public IObservable<object> OnCallPressed { get; }

        /// <summary>
        /// Carries the pressed number as a string, unlike OnCallPressed, which carries no value.
        /// </summary>
        public IObservable<string> OnPhoneNumberPressed { get; }

        public IObservable<object> OnTextTapped { get; }

        public IObservable<object> OnEmailTapped { get; }

        public IObservable<object> OnBackTapped { get; }

        public IObservable<object> OnEditContactTapped { get; }

        void ShowHideMenuOptions(bool showEditContact);

        void LoadData(List<ContactDetailsItem> dataItems);

        void ShowContactPhoneListBottomSheet(IEnumerable<ContactPhone> contactPhoneList);

        void NavigateToPhoneCall(string phoneNumber);

        void NavigateToText(string phoneNumber);

        void NavigateToEmailOptions(string email);

        void ShowEditContact(int customerId, int contactId);

        void PopView();
    }
}
