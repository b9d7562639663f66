/*
 * Keeps customers and their contact lists in step across two tables. Reads fill each customer's
 * Contacts from the contact store. Every insert or update runs one reconciliation pass: it matches
 * server-known customers and contacts to their local Ids, writes new or changed customers, then
 * inserts, updates and deletes contacts so that each customer's stored contacts equal its list.
 * Deletes remove a customer's contacts before the customer rows.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using System;

namespace VelraNia.Mobile.Core
{
	public class CustomerDataAccess : SharedSQLiteDataAccess<Customer>
	{
		/// <summary>
		/// Contact store used for reads, for the contact half of saves, and for cascading deletes.
		/// </summary>
		private readonly IDataAccess<Contact> _contactDataAccess;

		public CustomerDataAccess(IVelraNiaDatabase db, IDataAccess<Contact> contactDataAccess)
			: base(db)
		{
			_contactDataAccess = contactDataAccess;
		}

		public override IEnumerable<Customer> Get()
		{
			var customerList = base.Get();

			// GetAllChildData is an iterator, so contacts are loaded only when the caller
			// enumerates the result.
			return GetAllChildData(customerList);
		}

		public override IEnumerable<Customer> Get(Expression<Func<Customer, bool>> predicate)
		{
			var customerList = base.Get(predicate);

			return GetAllChildData(customerList);
		}

		public override Customer Find(Expression<Func<Customer, bool>> predicate)
		{
			var customer = base.Find(predicate);

			// A null result from the base lookup is returned as null, with no contact query.
			return GetChildData(customer);
		}

		public override int Insert(Customer customer)
		{
			if (customer == null)
			{
				return 0;
			}

			var customerList = new List<Customer>{
				customer
			};

			// Insert and Update share SaveAllChildData, so inserting a customer whose Id or
			// CustomerId is already stored updates that row instead of adding one.
			return SaveAllChildData(customerList);
		}

		public override int InsertAll(IEnumerable<Customer> customerList)
		{
			if (customerList.IsNullOrEmpty())
			{
				return 0;
			}

			return SaveAllChildData(customerList.ToList());
		}

		public override int Update(Customer customer)
		{
			if (customer == null)
			{
				return 0;
			}

			var customerList = new List<Customer>{
				customer
			};

			return SaveAllChildData(customerList);
		}

		public override int UpdateAll(IEnumerable<Customer> customerList)
		{
			if (customerList.IsNullOrEmpty())
			{
				return 0;
			}

			return SaveAllChildData(customerList.ToList());
		}

		public override int Delete(Customer customer)
		{
			if (customer == null)
			{
				return 0;
			}

			var customerList = new List<Customer>{
				customer
			};

			return DeleteAllChildData(customerList);
		}

		public override int DeleteAll(IEnumerable<Customer> customerList)
		{
			if (customerList.IsNullOrEmpty())
			{
				return 0;
			}

			return DeleteAllChildData(customerList);
		}

		#region Private Methods

		private Customer GetChildData(Customer customer)
		{
			if (customer != null)
			{
				// One contact query per customer; the list variants below load all contacts once
				// instead.
				customer.Contacts = _contactDataAccess.Get(_ => _.CustomerId == customer.Id).ToNullSafeList();
			}

			return customer;
		}

		private IEnumerable<Customer> GetAllChildData(IEnumerable<Customer> customerList)
		{
			// All contacts are grouped by CustomerId in a single read, so each customer costs only
			// a dictionary lookup rather than a query.
			var contactTable = _contactDataAccess.Get().ToSafeDictionaryOfLists(a => a.CustomerId);

			foreach (var c in customerList)
			{
				List<Contact> contacts;

				// Customers with no stored contacts get an empty list rather than null.
				c.Contacts = contactTable.TryGetValue(c.Id, out contacts) ? contacts : new List<Contact>();

				yield return c;
			}
		}

		private int SaveAllChildData(IEnumerable<Customer> customerList)
		{
			var returnInt = 0;
			var contactHashtable = new Dictionary<int, IEnumerable<Contact>>();

			var individualContactCustomerList = new List<Customer>();

			if (!customerList.IsNullOrEmpty())
			{
				// Snapshot of every stored customer by local Id, used to split the input into
				// inserts and updates.
				var existingCustomerTable = GetBase().ToNullSafeDictionary(a => a.Id);

				// Maps a stored customer's CustomerId to its local Id, taking only rows that have
				// a CustomerId and a positive Id.
				var customerIdTable = existingCustomerTable.Where(a => a.Value.CustomerId.HasValue && a.Value.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.Value.CustomerId, a => a.Key);

				var insertList = new List<Customer>();
				var updateList = new List<Customer>();

				foreach (var customer in customerList)
				{
					// Example: an incoming customer with Id 0 and CustomerId 42, where stored row
					// 7 has CustomerId 42, takes Id 7 and is then updated instead of inserted
					// twice.
					var id = customer.Id;

					// Check whether this customer has previously been saved onto the server Db
					if (id == 0 && customer.CustomerId != null && customerIdTable.TryGetValue(customer.CustomerId, out var foundId))
					{
						id = foundId;
						customer.Id = id;
					}

					// Individual customers without a linked contact are set aside so the link can
					// be filled after their contacts get Ids; other types have both link fields
					// cleared.
					if (customer.Type == CustomerType.Individual)
					{
						if (customer.IndividualContactId == null || customer.IndividualContactId == 0)
						{
							individualContactCustomerList.Add(customer);
						}
					}
					else
					{
						customer.IndividualContactId = null;
						customer.ServerIndividualContactId = null;
					}

					// A missing Id means insert; a stored row is rewritten only when AreDifferent
					// reports a change, so unchanged customers cost no write.
					if (!existingCustomerTable.TryGetValue(id, out Customer existingCustomer))
					{
						insertList.Add(customer);
					}
					else
					{
						if (customer.AreDifferent(existingCustomer))
						{
							updateList.Add(customer);
						}
					}
				}

				if (!insertList.IsNullOrEmpty())
				{
					// Customers are written before the contact pass, which then reads each
					// customer.Id as the contacts' CustomerId.
					returnInt += base.InsertAll(insertList);
				}

				if (!updateList.IsNullOrEmpty())
				{
					returnInt += base.UpdateAll(updateList);
				}

				foreach (var customer in customerList)
				{
					var localId = customer.Id;

					if (!customer.Contacts.IsNullOrEmpty())
					{
						foreach (var contact in customer.Contacts)
						{
							contact.CustomerId = localId;
						}

						// Dictionary.Add throws ArgumentException if two customers in the list end
						// up with the same Id.
						contactHashtable.Add(localId, customer.Contacts);
					}
					else
					{
						// An empty list still gets an entry, so all of that customer's stored
						// contacts are deleted below.
						contactHashtable.Add(localId, new List<Contact>());
					}
				}
			}

			if (!contactHashtable.IsNullOrEmpty())
			{
				var updateContactHashtable = contactHashtable;

				var existingContactHashtable = _contactDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.CustomerId);

				var insertList = new List<Contact>();
				var updateList = new List<Contact>();
				var deleteList = new List<Contact>();

				foreach (var kvp in updateContactHashtable)
				{
					var customerId = kvp.Key;
					var contactList = kvp.Value;

					// With nothing stored for this customer, every contact in its list is
					// inserted.
					if (!existingContactHashtable.TryGetValue(customerId, out var existingContactList))
					{
						foreach (var contact in contactList)
						{
							contact.CustomerId = customerId;
							insertList.Add(contact);
						}

						continue;
					}

					foreach (var contact in contactList)
					{
						if (contact.Id == 0 && contact.ContactId != null)
						{
							// First check if the ContactId matches, if so, we need to preserve the primary Id field
							// to prevent the update request from being rejected by the server
							var foundContact = existingContactList.FirstOrDefault(a => a.ContactId == contact.ContactId);
							if (foundContact != null)
							{
								contact.Id = foundContact.Id;
							}
						}
					}

					// Built after Ids are resolved from ContactId, so matched contacts count as
					// existing; unmatched new contacts keep Id 0.
					var newContactIdHashSet = contactList.Select(a => a.Id).ToHashSet();

					// Example: stored contacts 3 and 5 with an incoming list of 5 and a new one:
					// contact 3 is deleted, 5 is updated, and the new one is inserted.
					foreach (var existingContact in existingContactList)
					{
						// Existing Contact exists in Contact cache but not in updateContactHashtable
						if (!newContactIdHashSet.Contains(existingContact.Id))
						{
							deleteList.Add(existingContact);
						}
					}

					var existingContactIdHashSet = existingContactList.Select(a => a.Id).ToHashSet();

					foreach (var contact in contactList)
					{
						// Contact exists in updateContactHashtable not in Contact cache, so insert
						if (!existingContactIdHashSet.Contains(contact.Id))
						{
							contact.CustomerId = customerId;
							insertList.Add(contact);
						}
						else
						{
							// Contact already exists in the Contact cache, so it can be updated
							updateList.Add(contact);
						}
					}
				}

				// Contact write counts are not added to the returned total, which counts only
				// customer rows.
				if (!insertList.IsNullOrEmpty())
				{
					_contactDataAccess.InsertAll(insertList);
				}

				if (!updateList.IsNullOrEmpty())
				{
					_contactDataAccess.UpdateAll(updateList);
				}

				if (!deleteList.IsNullOrEmpty())
				{
					_contactDataAccess.DeleteAll(deleteList);
				}
			}

			if (!individualContactCustomerList.IsNullOrEmpty())
			{
				// Update individual contact to fix the individualContactId value missing bug
				foreach (var customer in individualContactCustomerList)
				{
					// Contacts have just been saved, so the contact whose ContactId equals
					// ServerIndividualContactId now has a local Id to link; with no match the link
					// stays as it was.
					var foundContact = customer.Contacts?.FirstOrDefault(a => customer.ServerIndividualContactId == a.ContactId);

					if (foundContact != null)
					{
						customer.IndividualContactId = foundContact.Id;
					}
				}

				// These customers are written again even if no link was found, and this count is
				// not added to the result.
				base.UpdateAll(individualContactCustomerList);
			}

			return returnInt;
		}

		private int DeleteAllChildData(IEnumerable<Customer> customerList)
		{
			var returnInt = 0;

			if (!customerList.IsNullOrEmpty())
			{
				var customerIdHashSet = customerList.Select(a => a.Id).ToHashSet();

				if (!customerIdHashSet.IsNullOrEmpty())
				{
					// Below the store's IN-clause limit the Ids are passed as a filter; at or
					// above it all rows are read and filtered in memory.
					var isDbClauseLimit = customerIdHashSet.Count < _contactDataAccess.InClauseLimit();

					var deleteContactList = isDbClauseLimit ? _contactDataAccess.GetBase(_ => customerIdHashSet.Contains(_.CustomerId)).ToNullSafeList() : _contactDataAccess.GetBase().EmptyIfNull().Where(a => customerIdHashSet.Contains(a.CustomerId)).ToList();

					if (!deleteContactList.IsNullOrEmpty())
					{
						// Contacts go first so that none is left pointing at a removed customer.
						_contactDataAccess.DeleteAll(deleteContactList);
					}

					// Customers are re-read by Id, so only rows actually stored are deleted and
					// counted.
					var deleteCustomerList = isDbClauseLimit ? GetBase(_ => customerIdHashSet.Contains(_.Id)).ToNullSafeList() : GetBase().EmptyIfNull().Where(a => customerIdHashSet.Contains(a.Id)).ToList();

					if (!deleteCustomerList.IsNullOrEmpty())
					{
						returnInt += base.DeleteAll(deleteCustomerList);
					}
				}
			}

			return returnInt;
		}

		#endregion
	}
}
