/*
 * Builds hard-coded customers for MockCustomerApi: two individuals and two businesses, each with
 * contacts that carry phones. Every level is a yield-based iterator, so nothing is created until a
 * sequence is enumerated, and each enumeration creates new objects with new DateCreated values.
 * Ids come from a starting number plus fixed offsets, and the starting numbers are chosen per
 * customer so that no contact id or phone id repeats across the whole set.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.WebApi.MockApi
{
    /// <summary>
    /// A class to create test data for MockCustomerApi
    /// </summary>
    internal static class MockDataForCustomerApi
    {
        /// <summary>
        /// Create some hard coded customer data
        /// </summary>
        /// <returns>sync package of customers</returns>
        public static SyncPackage<CustomerModel> GetCustomerData()
        {
            // Updates and Deletes are empty sequences rather than null; Inserts stays lazy, so
            // each pass over it yields fresh customer objects.
            return new SyncPackage<CustomerModel>
            {
                Inserts = GetCustomers(),
                Updates = Enumerable.Empty<CustomerModel>(),
                Deletes = Enumerable.Empty<CustomerModel>(),
                SyncDate = DateTime.UtcNow
            };
        }

        private static IEnumerable<CustomerModel> GetCustomers()
        {
            // Individuals (ids 1 and 2) come before businesses (ids 3 and 4).
            return GetIndividualCustomers().Concat(GetBusinessCustomers());
        }

        public static IEnumerable<CustomerModel> GetIndividualCustomers()
        {
            // IndividualContactId reads contact 1 from its own enumeration of GetContacts(0),
            // while Contacts holds a separate lazy sequence, so the ids match but the objects are
            // not the same instances.
            yield return new CustomerModel
            {
                CustomerId = 1,
                Type = CustomerType.Individual,
                IndividualContactId = GetContacts(0).ElementAt(0).ContactId,
                Contacts = GetContacts(0)
            };

            // ElementAt(1) picks the second contact, the non-primary one, so with base 100 the id
            // is 102 rather than 101.
            yield return new CustomerModel
            {
                CustomerId = 2,
                Type = CustomerType.Individual,
                IndividualContactId = GetContacts(100).ElementAt(1).ContactId,
                Contacts = GetContacts(100)
            };
        }

        private static IEnumerable<CustomerModel> GetBusinessCustomers()
        {
            // Take(2) keeps the first two business contacts: with base 200 these are Joe (203) and
            // Mary (204), with phones 223, 224, 233 and 234.
            yield return new CustomerModel
            {
                CustomerId = 3,
                Type = CustomerType.Business,
                Contacts = GetBusinessContacts(200).Take(2),
                BusinessName = "Acme Roofing",
                Phone = "1234567890",
                DateCreated = DateTime.UtcNow,
                City = "Chico",
                IsActive = true,
                PostalCode = "95926",
                StateProvidence = "CA",
                Street = "123 main st",
                Country = "US",
                WebSite = "www.acmeroofing.com"
            };

            // Skip(2) keeps the last two: with base 300 these are Bill (305) and Alice (306), with
            // phones 343, 344, 353 and 354; the two skipped contacts are still built each time the
            // sequence runs.
            yield return new CustomerModel
            {
                CustomerId = 4,
                Type = CustomerType.Business,
                Contacts = GetBusinessContacts(300).Skip(2),
                BusinessName = "Acme Plumbing",
                Phone = "9876543210",
                DateCreated = DateTime.UtcNow,
                City = "Chico",
                IsActive = true,
                PostalCode = "95926",
                StateProvidence = "CA",
                Street = "123 main st",
                Country = "US",
                WebSite = "www.acmeplumbing.com"
            };
        }

        /// <summary>
        /// Yields two contacts with ids startingId+1 and startingId+2. The first passes startingId
        /// to GetContactPhones and the second passes startingId+10, so for base 0 the phone ids are
        /// 1 and 2, then 11 and 12.
        /// </summary>
        private static IEnumerable<ContactModel> GetContacts(int startingId)
        {
            yield return new ContactModel
            {
                ContactId = startingId + 1,
                DateCreated = DateTime.UtcNow,
                Email = "test4@sample.com",
                FirstName = "Willy",
                LastName = "Wonka",
                Role = "Customer",
                IsPrimary = true,
                Phones = GetContactPhones(startingId)
            };

            yield return new ContactModel
            {
                ContactId = startingId + 2,
                DateCreated = DateTime.UtcNow,
                Email = "test5@sample.com",
                FirstName = "Oompa",
                LastName = "Loompa",
                Role = "Minion",
                IsPrimary = false,
                Phones = GetContactPhones(startingId + 10)
            };
        }

        /// <summary>
        /// Yields four contacts with ids startingId+3 to startingId+6, alternating primary and
        /// non-primary; their phone bases step by 10 from startingId+20, which keeps each contact's
        /// pair of phone ids apart.
        /// </summary>
        private static IEnumerable<ContactModel> GetBusinessContacts(int startingId)
        {
            yield return new ContactModel
            {
                ContactId = startingId + 3,
                DateCreated = DateTime.UtcNow,
                Email = "test@sample.com",
                FirstName = "Joe",
                LastName = "Smith",
                Role = "Customer",
                IsPrimary = true,
                Phones = GetBusinessContactPhones(startingId + 20)
            };

            yield return new ContactModel
            {
                ContactId = startingId + 4,
                DateCreated = DateTime.UtcNow,
                Email = "test1@sample.com",
                FirstName = "Mary",
                LastName = "Smith",
                Role = "Spouse",
                IsPrimary = false,
                Phones = GetBusinessContactPhones(startingId + 30)
            };

            yield return new ContactModel
            {
                ContactId = startingId + 5,
                DateCreated = DateTime.UtcNow,
                Email = "test2@sample.com",
                FirstName = "Bill",
                LastName = "Jones",
                Role = "Customer",
                IsPrimary = true,
                Phones = GetBusinessContactPhones(startingId + 40)
            };

            yield return new ContactModel
            {
                ContactId = startingId + 6,
                DateCreated = DateTime.UtcNow,
                Email = "test3@sample.com",
                FirstName = "Alice",
                LastName = "Jones",
                Role = "Spouse",
                IsPrimary = false,
                Phones = GetBusinessContactPhones(startingId + 50)
            };
        }

        /// <summary>
        /// Phone ids are startingId+1 (Other) and startingId+2 (Work).
        /// </summary>
        private static IEnumerable<ContactPhoneModel> GetContactPhones(int startingId)
        {
            yield return new ContactPhoneModel
            {
                ContactPhoneId = startingId + 1,
                DateCreated = DateTime.UtcNow,
                Number = "9999999999",
                Type = ContactPhoneType.Other
            };

            yield return new ContactPhoneModel
            {
                ContactPhoneId = startingId + 2,
                DateCreated = DateTime.UtcNow,
                Number = "1111111111",
                Type = ContactPhoneType.Work
            };
        }

        /// <summary>
        /// Phone ids are startingId+3 (Other) and startingId+4 (Mobile); the +3 offset stacks on
        /// the caller's +20 to +50, so base 200 gives 223 and 224 for the first contact.
        /// </summary>
        private static IEnumerable<ContactPhoneModel> GetBusinessContactPhones(int startingId)
        {
            yield return new ContactPhoneModel
            {
                ContactPhoneId = startingId + 3,
                DateCreated = DateTime.UtcNow,
                Number = "8282828282",
                Type = ContactPhoneType.Other
            };

            yield return new ContactPhoneModel
            {
                ContactPhoneId = startingId + 4,
                DateCreated = DateTime.UtcNow,
                Number = "7070707070",
                Type = ContactPhoneType.Mobile
            };
        }

    }
}
