/*
 * Contract for a contacts list view that emits tapped contacts, loads a contact list and opens a
 * contact by ID.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Comments
{
    public interface IContactsListView : VelraNia.Mobile.Views.IView, ICommunicationChildView
    {
        IObservable<Domain.Contact> OnContactTapped { get; }
        bool LoadData(IEnumerable<Domain.Contact> contacts);

        void PushContactView(int contactID);
    }
}
