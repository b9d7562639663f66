/*
 * Represents one phone number of a contact, with a local auto-increment Id, an optional
 * ContactPhoneId, the owning ContactId, a type, three timestamps and an IsSynced flag.
 */
using System;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class ContactPhone : IDataAccessCompare<ContactPhone>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int? ContactPhoneId { get; set; }

        public int ContactId { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// Type has no field of its own. Reading casts TypeCode to ContactPhoneType, and writing
        /// casts the enum back into TypeCode.
        /// </summary>
        [Ignore]
        public ContactPhoneType Type
        {
            get => (ContactPhoneType) TypeCode;
            set => TypeCode = (byte) value;
        }
        public byte TypeCode { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? DateUpdated { get; set; }

        public DateTime? DateDeleted { get; set; }
        
        public bool IsSynced { get; set; }

        /// <summary>
        /// Returns true when ContactId, Number, TypeCode or any of the three timestamps differ.
        /// Each timestamp goes through WithoutMilliSeconds on both sides. Id, ContactPhoneId and
        /// IsSynced are not compared.
        /// </summary>
        public bool AreDifferent(ContactPhone data)
        {
            if (ContactId == data.ContactId &&
                Number == data.Number &&
                TypeCode == data.TypeCode &&
                DateCreated.WithoutMilliSeconds() == data.DateCreated.WithoutMilliSeconds() &&
                DateUpdated.WithoutMilliSeconds() == data.DateUpdated.WithoutMilliSeconds() &&
                DateDeleted.WithoutMilliSeconds() == data.DateDeleted.WithoutMilliSeconds())
            {
                return false;
            }
            return true;
        }
    }
}
