/*
 * Maps a contact phone type to its localized label using a lookup table rebuilt on every call. A
 * type missing from the table yields an empty string instead of throwing.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class ContactPhoneTypeExtension
    {
        public static string GetContactPhoneTypeString(this ContactPhoneType contactPhoneType)
        {
            var dict = new Dictionary<ContactPhoneType, string>
            {
                {ContactPhoneType.Fax, LocalizedStrings.Fax},
                {ContactPhoneType.Home, LocalizedStrings.Home},
                {ContactPhoneType.Mobile, LocalizedStrings.Mobile},
                {ContactPhoneType.Other, LocalizedStrings.Other},
                {ContactPhoneType.Work, LocalizedStrings.Work},
            };

            return dict.GetValueOrDefault(contactPhoneType, string.Empty);
        }
    }
}
