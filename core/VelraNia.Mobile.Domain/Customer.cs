/*
 * Holds a customer, either a company or another type, with address, contact and sync fields, and
 * derives display text from them. CustomerName depends on the caller filling in the Contacts list.
 * The address properties are built only from the customer's own fields. AreDifferent decides
 * whether two copies of a customer hold different data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class Customer : IDataAccessCompare<Customer>
    {
        //--- Storage
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int? CustomerId { get; set; }

        /// <summary>
        /// Type has no field of its own and casts to and from TypeCode.
        /// </summary>
        [Ignore]
        public CustomerType Type
        {
            get => (CustomerType) TypeCode;
            set => TypeCode = (byte) value;
        }
        public byte TypeCode { get; set; }

        public int? ServerIndividualContactId { get; set; }

        public int? IndividualContactId { get; set; }

        public string BusinessName { get; set; }

        public string Street { get; set; }

        public string City { get; set; }
        
        public string StateProvidence { get; set; }
        
        public string Country { get; set; }
        
        public string PostalCode { get; set; }

        public string Phone { get; set; }

        public string WebSite { get; set; }

        public string Notes { get; set; }

        public bool IsActive { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? DateUpdated { get; set; }

        public DateTime? DateDeleted { get; set; }

        //--- Sync Data
        public bool IsSynced { get; set; }

        public bool RecordUpdated { get; set; }

        //--- Display Data
        [Ignore]
        public List<Contact> Contacts { get; set; }

        [Ignore]
        public string CustomerName
        {
            // Company customers use BusinessName. Other types return the FullName of the contact
            // in Contacts whose Id equals IndividualContactId. The result falls back to an empty
            // string when Contacts fails the IsNullOrEmpty check, the id is unset or no contact
            // matches.
            get
            {
                if (CustomerType.Company == Type)
                {
                    return BusinessName;
                }
                else if (!Contacts.IsNullOrEmpty())
                {
                    if (IndividualContactId.HasValue)
                    {
                        var contact = Contacts.FirstOrDefault(b => b.Id == IndividualContactId);

                        if (contact != null)
                        {
                            return contact.FullName;
                        }
                    }
                }

                return string.Empty;
            }
        }

        [Ignore]
        public string Address
        {
            // Joins the five parts with single spaces, turns line breaks into spaces and trims the
            // ends. A null part adds nothing, but its separator stays. For example, Street "1 Elm"
            // and City "Oslo" with the rest null give "1 Elm Oslo".
            get { return (Street + " " + City + " " + StateProvidence + " " + PostalCode + " " + Country).Replace("\r\n", " ").Trim(); }
        }

        [Ignore]
        public string StreetDisplay
        {
            get
            {
                if (Street != null)
                {
                    return Street.Replace("\r\n", " ").Trim();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Cache for CityStateZip, filled on the first read and returned as is after that,
        /// including when it is an empty string.
        /// </summary>
        string _citStateZip;
        [Ignore]
        public string CityStateZip
        {
            get
            {
                // Blank parts are skipped and the rest are trimmed. State and postal code are
                // joined by a space, then placed after the city with a comma. So City " Austin ",
                // StateProvidence "TX" and PostalCode "78701" give "Austin, TX 78701", and a
                // postal code alone gives "78701".
                if (_citStateZip == null)
                {
                    var cityStateZip = new List<string>();
                    var stateZip = new List<string>();

                    if (!string.IsNullOrWhiteSpace(City))
                    {
                        cityStateZip.Add(City.Trim());
                    }

                    if (!string.IsNullOrWhiteSpace(StateProvidence))
                    {
                        stateZip.Add(StateProvidence.Trim());
                    }

                    if (!string.IsNullOrWhiteSpace(PostalCode))
                    {
                        stateZip.Add(PostalCode.Trim());
                    }

                    if (stateZip.Count > 0)
                    {
                        cityStateZip.Add(string.Join(" ", stateZip));
                    }

                    _citStateZip = string.Join(", ", cityStateZip);
                }

                return _citStateZip;
            }
        }

        /// <summary>
        /// Any mismatch returns true. Every field is compared except Id, IndividualContactId,
        /// RecordUpdated and the display members. IsSynced is included, and the timestamps go
        /// through WithoutMilliSeconds.
        /// </summary>
        public bool AreDifferent(Customer data)
        {
            if (CustomerId == data.CustomerId &&
                TypeCode == data.TypeCode &&
                ServerIndividualContactId == data.ServerIndividualContactId &&
                BusinessName == data.BusinessName &&
                Street == data.Street &&
                City == data.City &&
                StateProvidence == data.StateProvidence &&
                Country == data.Country &&
                PostalCode == data.PostalCode &&
                Phone == data.Phone &&
                WebSite == data.WebSite &&
                Notes == data.Notes &&
                IsActive == data.IsActive &&
                DateCreated.WithoutMilliSeconds() == data.DateCreated.WithoutMilliSeconds() &&
                DateUpdated.WithoutMilliSeconds() == data.DateUpdated.WithoutMilliSeconds() &&
                DateDeleted.WithoutMilliSeconds() == data.DateDeleted.WithoutMilliSeconds() &&
                IsSynced == data.IsSynced)
            {
                return false;
            }
            return true;
        }
    }
}
