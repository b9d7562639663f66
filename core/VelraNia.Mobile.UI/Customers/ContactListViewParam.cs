/*
 * Picker parameters for the contact list, adding the record the contacts are associated with: an
 * association type plus an optional int id and an optional Guid.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Pickers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactListViewParam : PickerParamsBase<ContactPickerItem>
    {
        public CommentAssociationType AssociationType { get; private set; }

        public int? AssociationId { get; private set; }

        public Guid? AssociationGuid { get; private set; }

        /// <summary>
        /// The data, selection, search and refresh delegates and the initial search text go
        /// straight to the picker base; this class only stores the association fields. The picker
        /// type defaults to CustomerContact.
        /// </summary>
        public ContactListViewParam(
            int? associationId,
            Guid? associationGuid,
            CommentAssociationType associationType,
            Func<Task<IEnumerable<ContactPickerItem>>> getData,
            Action<ContactPickerItem> itemSelected,
            Action<string> searchTextChanged,
            Func<Task<bool>> dataRefreshed,
            string initialSearchText = null,
            PickerType pickerType = PickerType.CustomerContact) : base(getData, itemSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        {
            AssociationType = associationType;
            AssociationId = associationId;
            AssociationGuid = associationGuid;
        }
    }
}
