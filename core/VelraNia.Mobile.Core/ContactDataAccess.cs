/*
 * Reads, saves and deletes contacts while keeping two kinds of child rows in step with each
 * contact: phone rows and job-link rows. Reads load contacts through the base class and then
 * attach each contact's phones and the job ids of its non-deleted links. Insert and Update both go
 * through one reconcile path. It first decides for each contact whether its row must be inserted,
 * updated or left alone. It then compares the contact's phones and job ids with the stored rows
 * and inserts, updates or deletes child rows to match. Deletes remove child rows before the
 * contact rows, and every write returns only the count of contact rows changed.
 */
using VelraNia.Mobile.Domain;

using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using VelraNia.Mobile.Data;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Wraps the shared SQLite access for Contact and overrides every read and write so that Phones
    /// and JobIds are loaded and saved along with the contact row.
    /// </summary>
    public class ContactDataAccess : SharedSQLiteDataAccess<Contact>
    {
        /// <summary>
        /// Child table for phone rows, keyed to a contact through ContactPhone.ContactId.
        /// </summary>
        private readonly IDataAccess<ContactPhone> _contactPhoneDataAccess;
        /// <summary>
        /// Child table linking contacts to jobs; rows carry an IsDeleted flag that reads filter on.
        /// </summary>
        private readonly IDataAccess<JobContact> _jobContactDataAccess;

        public ContactDataAccess(IVelraNiaDatabase db, IDataAccess<ContactPhone> contactPhoneDataAccess, IDataAccess<JobContact> jobContactDataAccess) : base(db)
        {
            _contactPhoneDataAccess = contactPhoneDataAccess;
            _jobContactDataAccess = jobContactDataAccess;
        }

        /// <summary>
        /// The result is lazy because GetAllChildData is an iterator, so the child tables are read
        /// only when the result is enumerated, and again on each enumeration.
        /// </summary>
        public override IEnumerable<Contact> Get()
        {
            IEnumerable<Contact> contactList = base.Get();
            return GetAllChildData(contactList);
        }

        public override IEnumerable<Contact> Get(Expression<System.Func<Contact, bool>> predicate)
        {
            IEnumerable<Contact> contactList = base.Get(predicate);
            return GetAllChildData(contactList);
        }

        /// <summary>
        /// A single contact gets two targeted child queries in GetChildData rather than the
        /// whole-table loads used by Get.
        /// </summary>
        public override Contact Find(Expression<System.Func<Contact, bool>> predicate)
        {
            Contact contact = base.Find(predicate);
            return GetChildData(contact);
        }

        public override int Insert(Contact contact)
        {
            // A null contact returns 0 without touching the database.
            if (contact == null) return 0;

            List<Contact> contactList = new List<Contact> { contact };
            // Insert uses the same reconcile as Update. A contact already stored under its Id or
            // its ContactId is updated, or left alone if unchanged, rather than inserted again.
            return SaveAllChildData(contactList);
        }

        public override int InsertAll(IEnumerable<Contact> contactList)
        {
            if (contactList.IsNullOrEmpty()) return 0;

            // ToList makes both loops in SaveAllChildData walk the same contact instances, so Id
            // values set in the first loop are seen in the second.
            return SaveAllChildData(contactList.ToList());
        }

        public override int Update(Contact contact)
        {
            if (contact == null) return 0;

            List<Contact> contactList = new List<Contact> { contact };
            return SaveAllChildData(contactList);
        }

        public override int UpdateAll(IEnumerable<Contact> contactList)
        {
            if (contactList.IsNullOrEmpty()) return 0;

            return SaveAllChildData(contactList.ToList());
        }

        public override int Delete(Contact contact)
        {
            if (contact == null) return 0;

            List<Contact> contactList = new List<Contact> { contact };
            return DeleteAllChildData(contactList);
        }

        public override int DeleteAll(IEnumerable<Contact> contactList)
        {
            if (contactList.IsNullOrEmpty()) return 0;

            return DeleteAllChildData(contactList);
        }

        private Contact GetChildData(Contact contact)
        {
            // This method is only called by Find(predicate)
            if (contact == null) return contact;

            // Phones are not filtered on any deleted flag, while job ids come only from links with
            // IsDeleted false.
            contact.Phones = _contactPhoneDataAccess.Get(_ => _.ContactId == contact.Id).ToNullSafeList();
            contact.JobIds = _jobContactDataAccess.Get(_ => _.IsDeleted == false && _.ContactId == contact.Id).EmptyIfNull().Select(a => a.JobId).ToList();

            return contact;
        }

        private IEnumerable<Contact> GetAllChildData(IEnumerable<Contact> contactList)
        {
            // This method is only called by Get() and Get(predicate)
            Dictionary<int, List<ContactPhone>> contactPhoneTable = _contactPhoneDataAccess.Get().ToSafeDictionaryOfLists(a => a.ContactId);
            // Both child tables are loaded once, grouped by ContactId, and then looked up for each
            // contact. This replaces two queries per contact with two queries in total.
            Dictionary<int, List<int>> jobContactTable = _jobContactDataAccess.Get(_ => _.IsDeleted == false).ToSafeDictionaryOfLists(a => a.ContactId, a => a.JobId);

            // Contacts with no child rows get fresh empty lists, so Phones and JobIds are never
            // left unset after a read.
            foreach (Contact contact in contactList)
            {
                // Phones
                contact.Phones = contactPhoneTable.TryGetValue(contact.Id, out List<ContactPhone> phoneList) ? phoneList : new List<ContactPhone>();

                // JobIds
                contact.JobIds = jobContactTable.TryGetValue(contact.Id, out List<int> jobIdList) ? jobIdList : new List<int>();

                yield return contact;
            }
        }

        /// <summary>
        /// Works in three phases: contact rows are inserted or updated, then phones are diffed for
        /// each contact, then job links are diffed. The child phases run after the contact writes
        /// so that contact.Id is read after the insert.
        /// </summary>
        private int SaveAllChildData(IEnumerable<Contact> contactList)
        {
            int numberOfRowsAffected = 0;

            Dictionary<int, IEnumerable<ContactPhone>> contactPhoneDictionary = new Dictionary<int, IEnumerable<ContactPhone>>();
            Dictionary<int, IEnumerable<int>> jobContactDictionary = new Dictionary<int, IEnumerable<int>>();

            if (contactList.IsNullOrEmpty() == false)
            {
                // Models: Db
                Dictionary<int, Contact> dbContactTable = GetBase().ToNullSafeDictionary(a => a.Id);
                // Maps a stored ContactId to the local Id for rows that have a ContactId and a
                // positive Id. An incoming contact that has only a ContactId can then be matched
                // to its stored row.
                Dictionary<int?, int> dbContactIdLookupTable = dbContactTable.Where(a => a.Value.ContactId.HasValue && a.Value.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.Value.ContactId, a => a.Key);

                // ToAdd/ToUpdate
                List<Contact> contactListToAdd = new List<Contact>();
                List<Contact> contactListToUpdate = new List<Contact>();
                foreach (Contact contact in contactList)
                {
                    int id = contact.Id;
                    // Example: an incoming contact has Id 0 and ContactId 42, and the stored row
                    // with ContactId 42 has Id 7. The contact's Id becomes 7, and the contact is
                    // then treated as existing.
                    if (id == 0 && contact.ContactId != null && dbContactIdLookupTable.TryGetValue(contact.ContactId, out int dbId))
                    {
                        id = dbId;
                        contact.Id = id;
                    }

                    // A contact not found by Id is inserted; a found one is updated only when
                    // AreDifferent reports a change, and an unchanged one adds nothing to the
                    // count.
                    if (!dbContactTable.TryGetValue(id, out Contact dbContact))
                    {
                        contactListToAdd.Add(contact);
                    }
                    else if (contact.AreDifferent(dbContact))
                    {
                        contactListToUpdate.Add(contact);
                    }
                }

                // Insert/Update: Contacts
                if (contactListToAdd.IsNullOrEmpty() == false)
                {
                    // Contact rows are written before the child loop below, which reads contact.Id
                    // again to key the phone and job rows.
                    numberOfRowsAffected += base.InsertAll(contactListToAdd);
                }
                if (contactListToUpdate.IsNullOrEmpty() == false)
                {
                    numberOfRowsAffected += base.UpdateAll(contactListToUpdate);
                }

                // Collections
                foreach (Contact contact in contactList)
                {
                    // Each contact adds one entry to each dictionary under its Id, so two contacts
                    // with the same Id in one call make Add throw.
                    int contactId = contact.Id;

                    // ContactPhones
                    if (contact.Phones.IsNullOrEmpty() == false)
                    {
                        foreach (ContactPhone contactPhone in contact.Phones)
                        {
                            // Each phone is stamped with the parent Id so that phones passed on to
                            // UpdateAll carry the right ContactId.
                            contactPhone.ContactId = contactId;
                        }

                        contactPhoneDictionary.Add(contactId, contact.Phones);
                    }
                    else
                    {
                        // An empty list is recorded rather than skipping the contact, so the diff
                        // below deletes every stored phone for a contact that now has none.
                        contactPhoneDictionary.Add(contactId, new List<ContactPhone>());
                    }

                    // JobContacts
                    jobContactDictionary.Add(contactId, contact.JobIds.IsNullOrEmpty() == false ? contact.JobIds : new List<int>());
                }
            }

            // The phone phase runs for every contact in the call, because each contact added an
            // entry in the loop above.
            if (contactPhoneDictionary.IsNullOrEmpty() == false)
            {
                // Models: UI
                Dictionary<int, IEnumerable<ContactPhone>> uiContactPhoneTable = contactPhoneDictionary;

                // Models: Db
                IDataAccess<ContactPhone> contactPhoneDataAccess = _contactPhoneDataAccess;
                // All phone rows are loaded and grouped by ContactId, then compared per contact.
                Dictionary<int, List<ContactPhone>> dbContactPhoneTable = contactPhoneDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.ContactId);

                // ToAdd/ToUpdate/ToDelete
                List<ContactPhone> contactPhoneListToAdd = new List<ContactPhone>();
                List<ContactPhone> contactPhoneListToUpdate = new List<ContactPhone>();
                List<ContactPhone> contactPhoneListToDelete = new List<ContactPhone>();
                foreach (KeyValuePair<int, IEnumerable<ContactPhone>> kvp in uiContactPhoneTable)
                {
                    int contactId = kvp.Key;
                    IEnumerable<ContactPhone> uiContactPhoneList = kvp.Value;

                    // A contact with no stored phones gets a new row for each incoming phone.
                    // Copies are inserted, so the incoming phone objects are not the ones passed
                    // to InsertAll.
                    if (!dbContactPhoneTable.TryGetValue(contactId, out List<ContactPhone> dbContactPhoneList))
                    {
                        // No ContactPhones exist yet
                        foreach (ContactPhone contactPhone in uiContactPhoneList)
                        {
                            ContactPhone contactPhoneToCreate = new ContactPhone
                            {
                                ContactPhoneId = contactPhone.ContactPhoneId,
                                ContactId = contactId,
                                Number = contactPhone.Number,
                                Type = contactPhone.Type,
                                DateCreated = contactPhone.DateCreated,
                                DateUpdated = contactPhone.DateUpdated,
                                DateDeleted = contactPhone.DateDeleted,
                                IsSynced = contactPhone.IsSynced
                            };

                            contactPhoneListToAdd.Add(contactPhoneToCreate);
                        }

                        continue;
                    }
                    else
                    {
                        // Look for existing ContactPhoneId's
                        foreach (ContactPhone contactPhone in uiContactPhoneList)
                        {
                            // Only phones with no local Id but with a ContactPhoneId are matched.
                            // Taking the stored Id makes the phone count as existing below, so it
                            // is not inserted again while its old row is deleted.
                            if (contactPhone.Id != 0) continue;
                            if (contactPhone.ContactPhoneId == null) continue;

                            ContactPhone dbContactPhone = dbContactPhoneList.FirstOrDefault(a => a.ContactPhoneId == contactPhone.ContactPhoneId);
                            if (dbContactPhone != null)
                            {
                                contactPhone.Id = dbContactPhone.Id;
                            }
                        }
                    }

                    // Lets look for ContactPhones that need to be removed
                    HashSet<int> contactPhoneIdHashSet = uiContactPhoneList.Select(a => a.Id).ToHashSet();
                    // Example: stored phone Ids are 3 and 5, and incoming Ids are 3 and 0. Row 5
                    // is deleted, row 3 is compared, and the phone with Id 0 is inserted as a new
                    // row.
                    foreach (ContactPhone dbContactPhone in dbContactPhoneList)
                    {
                        if (contactPhoneIdHashSet.Contains(dbContactPhone.Id)) continue;

                        contactPhoneListToDelete.Add(dbContactPhone);
                    }

                    // Lets look for ContactPhones that need to be created or updated
                    Dictionary<int, ContactPhone> dbContactPhoneIdTable = dbContactPhoneList.ToDictionary(a => a.Id);
                    foreach (ContactPhone contactPhone in uiContactPhoneList)
                    {
                        // Any incoming Id not stored for this contact, including 0, produces a new
                        // row copied from the incoming phone.
                        if (!dbContactPhoneIdTable.TryGetValue(contactPhone.Id, out ContactPhone dbContactPhone))
                        {
                            ContactPhone contactPhoneToCreate = new ContactPhone
                            {
                                ContactPhoneId = contactPhone.ContactPhoneId,
                                ContactId = contactId,
                                Number = contactPhone.Number,
                                Type = contactPhone.Type,
                                DateCreated = contactPhone.DateCreated,
                                DateUpdated = contactPhone.DateUpdated,
                                DateDeleted = contactPhone.DateDeleted,
                                IsSynced = contactPhone.IsSynced
                            };

                            contactPhoneListToAdd.Add(contactPhoneToCreate);
                        }
                        else if (dbContactPhone.AreDifferent(contactPhone))
                        {
                            // Updates pass the incoming phone object itself, whose ContactId was
                            // stamped earlier, rather than a copy.
                            contactPhoneListToUpdate.Add(contactPhone);
                        }
                    }
                }

                // Insert/Update/Delete: ContactPhones
                if (contactPhoneListToAdd.IsNullOrEmpty() == false)
                {
                    // Child inserts, updates and deletes are not added to numberOfRowsAffected.
                    contactPhoneDataAccess.InsertAll(contactPhoneListToAdd);
                }
                if (contactPhoneListToUpdate.IsNullOrEmpty() == false)
                {
                    contactPhoneDataAccess.UpdateAll(contactPhoneListToUpdate);
                }
                if (contactPhoneListToDelete.IsNullOrEmpty() == false)
                {
                    contactPhoneDataAccess.DeleteAll(contactPhoneListToDelete);
                }
            }

            if (jobContactDictionary.IsNullOrEmpty() == false)
            {
                // Models: UI
                Dictionary<int, IEnumerable<int>> uiJobContactTable = jobContactDictionary;

                // Models: Db
                IDataAccess<JobContact> jobContactDataAccess = _jobContactDataAccess;
                // Links are loaded with their IsDeleted flag, so soft-deleted links also appear in
                // the per-contact lists.
                Dictionary<int, List<JobContact>> dbJobContactTable = jobContactDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.ContactId);

                // ToAdd/ToDelete
                List<JobContact> jobContactListToAdd = new List<JobContact>();
                List<JobContact> jobContactListToDelete = new List<JobContact>();
                foreach (KeyValuePair<int, IEnumerable<int>> kvp in uiJobContactTable)
                {
                    int contactId = kvp.Key;
                    IEnumerable<int> uiJobIds = kvp.Value;

                    // A contact with no stored links gets one new link per job id; a job id listed
                    // twice gives two links.
                    if (!dbJobContactTable.TryGetValue(contactId, out List<JobContact> dbJobContactList))
                    {
                        // No JobContacts exist yet
                        foreach (int jobId in uiJobIds)
                        {
                            // New links are written with IsSynced true and IsDeleted false.
                            JobContact jobContact = new JobContact
                            {
                                JobId = jobId,
                                ContactId = contactId,
                                IsSynced = true,
                                IsDeleted = false
                            };

                            jobContactListToAdd.Add(jobContact);
                        }

                        continue;
                    }

                    // Lets look for JobContacts that need to be removed
                    HashSet<int> uiJobIdHashSet = uiJobIds.ToHashSet();
                    foreach (JobContact dbJobContact in dbJobContactList)
                    {
                        // A link is kept only if its job is still wanted and it is not
                        // soft-deleted. Example: stored links are job 4 (deleted) and job 6
                        // (active), and the incoming ids are [4]. Both stored rows are deleted,
                        // and the lines below insert a fresh link for job 4.
                        if (uiJobIdHashSet.Contains(dbJobContact.JobId) && dbJobContact.IsDeleted == false) continue;

                        jobContactListToDelete.Add(dbJobContact);
                    }

                    // Lets look for JobContacts that need to be created
                    HashSet<int> dbJobIdHashSet = dbJobContactList.Where(a => a.IsDeleted == false).Select(a => a.JobId).ToHashSet();
                    foreach (int jobId in uiJobIds)
                    {
                        // Only active stored links count as present here, which is why a wanted
                        // job whose link is soft-deleted gets a new link.
                        if (dbJobIdHashSet.Contains(jobId)) continue;

                        JobContact jobContact = new JobContact
                        {
                            JobId = jobId,
                            ContactId = contactId,
                            IsSynced = true,
                            IsDeleted = false
                        };

                        jobContactListToAdd.Add(jobContact);
                    }
                }

                // Insert/Delete: JobContacts
                if (jobContactListToAdd.IsNullOrEmpty() == false)
                {
                    // Link inserts and deletes act on separate row objects, so running the inserts
                    // first does not affect which rows are deleted.
                    jobContactDataAccess.InsertAll(jobContactListToAdd);
                }
                if (jobContactListToDelete.IsNullOrEmpty() == false)
                {
                    jobContactDataAccess.DeleteAll(jobContactListToDelete);
                }
            }

            // Only contact rows inserted or updated in the first phase are counted.
            return numberOfRowsAffected;
        }

        /// <summary>
        /// Removes phones and job links before the contact rows, selecting them by the Ids of the
        /// given contacts.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<Contact> contactList)
        {
            int numberOfRowsAffected = 0;

            if (contactList.IsNullOrEmpty() == false)
            {
                // HashSet for where clause
                HashSet<int> contactIdHashSet = contactList.Select(a => a.Id).ToHashSet();
                if (contactIdHashSet.IsNullOrEmpty() == false)
                {
                    // Below the IN-clause limit the Id filter goes into the query; at or above it,
                    // whole tables are loaded and filtered in memory. The phone table's limit
                    // decides this for all three queries.
                    bool whereClauseLimitIsOk = contactIdHashSet.Count < _contactPhoneDataAccess.InClauseLimit();

                    // ContactPhones: Get -> Delete
                    List<ContactPhone> contactPhoneList = whereClauseLimitIsOk
                        ? _contactPhoneDataAccess.GetBase(_ => contactIdHashSet.Contains(_.ContactId)).ToNullSafeList()
                        : _contactPhoneDataAccess.GetBase().EmptyIfNull().Where(a => contactIdHashSet.Contains(a.ContactId)).ToList();
                    if (contactPhoneList.IsNullOrEmpty() == false)
                    {
                        _contactPhoneDataAccess.DeleteAll(contactPhoneList);
                    }

                    // JobContacts: Get -> Delete
                    List<JobContact> jobContactList = whereClauseLimitIsOk
                        ? _jobContactDataAccess.GetBase(_ => contactIdHashSet.Contains(_.ContactId)).ToNullSafeList()
                        : _jobContactDataAccess.GetBase().EmptyIfNull().Where(a => contactIdHashSet.Contains(a.ContactId)).ToList();
                    if (jobContactList.IsNullOrEmpty() == false)
                    {
                        _jobContactDataAccess.DeleteAll(jobContactList);
                    }

                    // Contacts: Get -> Delete
                    List<Contact> dbContactList = whereClauseLimitIsOk
                        ? GetBase(_ => contactIdHashSet.Contains(_.Id)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => contactIdHashSet.Contains(a.Id)).ToList();
                    if (dbContactList.IsNullOrEmpty() == false)
                    {
                        // The return value counts deleted contact rows only, not the phone and
                        // link rows removed above.
                        numberOfRowsAffected += base.DeleteAll(dbContactList);
                    }
                }
            }

            return numberOfRowsAffected;
        }
    }
}
