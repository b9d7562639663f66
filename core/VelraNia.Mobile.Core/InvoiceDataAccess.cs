/*
 * Stores invoices in a local SQLite database together with their child rows: quote sections,
 * attachments, emails, transactions, job links and quote links, plus the customer each invoice
 * points to. Reads go through the base class and then attach children. Find does this one query
 * per child table, while list reads load each table once and group its rows by local invoice id.
 * Insert, Update and their batch forms all go into SaveAllChildData, which decides per invoice
 * whether to insert or update by its local Id, then brings each child table in line with the
 * incoming lists by deleting, inserting and updating rows. Deletes remove the child rows first and
 * the invoice rows last, and the counts returned cover invoice rows only, never child rows.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Overrides the base read and write methods shown here so that an invoice is always read with
    /// its children attached and always written or deleted together with them.
    /// </summary>
    public class InvoiceDataAccess : SharedSQLiteDataAccess<Invoice>
    {
        /// <summary>
        /// Accessors for the child tables. Their rows are written with the invoice's local Id in
        /// LocalInvoiceId (or in InvoiceId for job links), not the server InvoiceId.
        /// </summary>
        private readonly IDataAccess<QuoteSection> _quoteSectionDataAccess;
        private readonly IDataAccess<InvoiceAttachment> _invoiceAttachmentDataAccess;
        private readonly IDataAccess<InvoiceEmail> _invoiceEmailDataAccess;
        private readonly IDataAccess<InvoiceTransaction> _invoiceTransactionDataAccess;
        /// <summary>
        /// Job link rows hold the local invoice Id in their InvoiceId column, unlike the other
        /// child tables, which use LocalInvoiceId; see the InvoiceJob rows built in
        /// SaveAllChildData.
        /// </summary>
        private readonly IDataAccess<InvoiceJob> _invoiceJobDataAccess;
        /// <summary>
        /// Link rows between quotes and invoices, carrying the local quote id and, when known, the
        /// quote Guid. SaveAllChildData also uses these rows as its only source for translating a
        /// quote Guid to a local quote id and back.
        /// </summary>
        private readonly IDataAccess<QuoteInvoice> _quoteInvoiceDataAccess;
        /// <summary>
        /// Customers are only read here: to attach Invoice.Customer on reads and to turn an
        /// invoice's CustomerId into LocalCustomerId on save.
        /// </summary>
        private readonly IDataAccess<Customer> _customerDataAccess;

        /// <summary>
        /// The database handle goes to the base class; the child accessors are kept for the read,
        /// save and delete helpers below.
        /// </summary>
        public InvoiceDataAccess(IVelraNiaDatabase db,
                                 IDataAccess<QuoteSection> quoteSectionDataAccess,
                                 IDataAccess<InvoiceAttachment> invoiceAttachmentDataAccess,
                                 IDataAccess<InvoiceEmail> invoiceEmailDataAccess,
                                 IDataAccess<InvoiceTransaction> invoiceTransactionDataAccess,
                                 IDataAccess<InvoiceJob> invoiceJobDataAccess,
                                 IDataAccess<QuoteInvoice> quoteInvoiceDataAccess,
                                 IDataAccess<Customer> customerDataAccess)
                : base(db)
        {
            _quoteSectionDataAccess = quoteSectionDataAccess;
            _invoiceAttachmentDataAccess = invoiceAttachmentDataAccess;
            _invoiceEmailDataAccess = invoiceEmailDataAccess;
            _invoiceTransactionDataAccess = invoiceTransactionDataAccess;
            _invoiceJobDataAccess = invoiceJobDataAccess;
            _quoteInvoiceDataAccess = quoteInvoiceDataAccess;
            _customerDataAccess = customerDataAccess;
        }

        /// <summary>
        /// Returns a lazy sequence: base.Get runs now, but children are attached only when the
        /// result is enumerated, and again on every further enumeration, because GetAllChildData is
        /// an iterator.
        /// </summary>
        public override IEnumerable<Invoice> Get()
        {
            var invoiceList = base.Get();
            return GetAllChildData(invoiceList);
        }

        /// <summary>
        /// The predicate filters invoices only; the child lookups then cover just the invoice ids
        /// that passed it.
        /// </summary>
        public override IEnumerable<Invoice> Get(System.Linq.Expressions.Expression<System.Func<Invoice, bool>> predicate)
        {
            var invoiceList = base.Get(predicate);
            return GetAllChildData(invoiceList);
        }

        /// <summary>
        /// Single-invoice path that loads children with one query per child table instead of in
        /// batch; a null result from base.Find is returned unchanged.
        /// </summary>
        public override Invoice Find(System.Linq.Expressions.Expression<System.Func<Invoice, bool>> predicate)
        {
            var invoice = base.Find(predicate);
            return GetChildData(invoice);
        }

        /// <summary>
        /// Insert and Update both use SaveAllChildData, which decides by the invoice's local Id (or
        /// its server InvoiceId) whether to insert or update. Inserting an invoice that is already
        /// stored therefore updates it. The result counts invoice rows only and is 0 when the
        /// stored row already matches.
        /// </summary>
        public override int Insert(Invoice invoice)
        {
            if (invoice == null) return 0;

            var invoiceList = new List<Invoice> { invoice };
            return SaveAllChildData(invoiceList);
        }

        /// <summary>
        /// The input is turned into a list once because SaveAllChildData walks it several times and
        /// writes Id and LocalCustomerId back onto the objects, which must be the same objects on
        /// every pass.
        /// </summary>
        public override int InsertAll(IEnumerable<Invoice> invoiceIEnumerable)
        {
            if (invoiceIEnumerable.IsNullOrEmpty()) return 0;

            var invoiceList = invoiceIEnumerable.ToList();
            return SaveAllChildData(invoiceList);
        }

        /// <summary>
        /// Same path as Insert; an invoice found neither by local Id nor by server InvoiceId is
        /// inserted rather than updated.
        /// </summary>
        public override int Update(Invoice invoice)
        {
            if (invoice == null) return 0;

            var invoiceList = new List<Invoice> { invoice };
            return SaveAllChildData(invoiceList);
        }

        public override int UpdateAll(IEnumerable<Invoice> invoiceIEnumerable)
        {
            if (invoiceIEnumerable.IsNullOrEmpty()) return 0;

            var invoiceList = invoiceIEnumerable.ToList();
            return SaveAllChildData(invoiceList);
        }

        /// <summary>
        /// Removes the invoice's child rows as well as the invoice row; an invoice with Id 0 is
        /// matched through its server InvoiceId.
        /// </summary>
        public override int Delete(Invoice invoice)
        {
            if (invoice == null) return 0;

            var invoiceList = new List<Invoice> { invoice };
            return DeleteAllChildData(invoiceList);
        }

        /// <summary>
        /// Returns the number of invoice rows the base delete reports; child rows removed along the
        /// way are not counted.
        /// </summary>
        public override int DeleteAll(IEnumerable<Invoice> invoiceIEnumerable)
        {
            if (invoiceIEnumerable.IsNullOrEmpty()) return 0;

            var invoiceList = invoiceIEnumerable.ToList();
            return DeleteAllChildData(invoiceList);
        }

        /// <summary>
        /// Fills every child property of one invoice in place and returns the same object. Each
        /// list comes from a separate query filtered by this invoice's local Id. The quote link
        /// table is read twice: once for all local quote ids and once for only the links that carry
        /// a quote Guid.
        /// </summary>
        Invoice GetChildData(Invoice invoice)
        {
            if (invoice != null)
            {
                // When LocalCustomerId is null, Customer is left as it was rather than cleared,
                // unlike the batch path, which sets it to null.
                if (invoice.LocalCustomerId != null)
                {
                    invoice.Customer = _customerDataAccess.Find(_ => _.Id == invoice.LocalCustomerId.Value);
                }

                invoice.SectionList = _quoteSectionDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id).ToNullSafeList();
                invoice.AttachmentList = _invoiceAttachmentDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id).ToNullSafeList();
                invoice.EmailList = _invoiceEmailDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id).ToNullSafeList();
                invoice.TransactionList = _invoiceTransactionDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id).ToNullSafeList();
                // Job links and quote links are flattened to plain id lists, matching the int list
                // shapes of JobList and QuoteIdList.
                invoice.JobList = _invoiceJobDataAccess.Get(_ => _.InvoiceId == invoice.Id).EmptyIfNull().Select(a => a.JobId).ToList();
                invoice.QuoteIdList = _quoteInvoiceDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id).EmptyIfNull().Select(a => a.LocalQuoteId).ToList();
                // Only links with a QuoteId give a Guid, so QuoteGuidList can be shorter than
                // QuoteIdList. For example, links {7→G1, 9→no Guid} give QuoteIdList [7, 9] and
                // QuoteGuidList [G1].
                invoice.QuoteGuidList = _quoteInvoiceDataAccess.Get(_ => _.LocalInvoiceId == invoice.Id && _.QuoteId != null).EmptyIfNull().Select(a => a.QuoteId.Value).ToList();
            }

            return invoice;
        }

        /// <summary>
        /// Batch form of GetChildData. It loads each child table once, groups rows by invoice id
        /// into dictionaries, and assigns from them while yielding. Invoices with no rows in a
        /// table get a fresh empty list, and Customer becomes null when no customer matches, so
        /// every child property is overwritten.
        /// </summary>
        IEnumerable<Invoice> GetAllChildData(IEnumerable<Invoice> invoiceList)
        {
            if (!invoiceList.IsNullOrEmpty())
            {
                // Local Ids of the invoices being returned; every child lookup below is narrowed
                // to this set.
                var invoiceIdHashSet = invoiceList.Select(a => a.Id).ToHashSet();

                // Loads all customers, not just the referenced ones, so the lookup in the loop is
                // a plain dictionary hit.
                var customerDictionary = _customerDataAccess.Get().ToNullSafeDictionary(a => a.Id);
                // When the id set is smaller than the accessor's InClauseLimit, the Contains
                // condition is passed to the accessor's Get as part of the predicate; otherwise
                // the whole table is read and filtered in memory. For example, with 3 invoices and
                // a limit above 3 the predicate branch is taken, and at or above the limit the
                // in-memory branch runs.
                var isBelowInLimit = invoiceIdHashSet.Count < _quoteSectionDataAccess.InClauseLimit();
                // Quote sections always take the in-memory route: every section that has a
                // LocalInvoiceId is read and then narrowed to this set, whatever the count.
                var quoteSectionDictionary = _quoteSectionDataAccess.Get(_ => _.LocalInvoiceId != null).EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId.Value)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId.Value);
                var invoiceAttachmentDictionary = isBelowInLimit ? _invoiceAttachmentDataAccess.Get(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId) : _invoiceAttachmentDataAccess.Get().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId);
                var invoiceEmailDictionary = isBelowInLimit ? _invoiceEmailDataAccess.Get(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId) : _invoiceEmailDataAccess.Get().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId);
                var invoiceTransactionDictionary = isBelowInLimit ? _invoiceTransactionDataAccess.Get(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId) : _invoiceTransactionDataAccess.Get().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId);
                // Job rows are keyed by their InvoiceId column and reduced to JobId values.
                var invoiceJobDictionary = isBelowInLimit ? _invoiceJobDataAccess.Get(_ => invoiceIdHashSet.Contains(_.InvoiceId)).ToSafeDictionaryOfLists(a => a.InvoiceId, a => a.JobId) : _invoiceJobDataAccess.Get().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.InvoiceId)).ToSafeDictionaryOfLists(a => a.InvoiceId, a => a.JobId);
                var quoteInvoiceDictionary = isBelowInLimit ? _quoteInvoiceDataAccess.Get(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId, a => a.LocalQuoteId) : _quoteInvoiceDataAccess.Get().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId, a => a.LocalQuoteId);
                // Second pass over the quote link table that keeps only links with a QuoteId and
                // reduces each to its Guid. The in-memory branch still filters on QuoteId in the
                // predicate, since that condition does not depend on the id count.
                var quoteDictionary = isBelowInLimit ? _quoteInvoiceDataAccess.Get(_ => _.QuoteId != null && invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId, a => a.QuoteId.Value) : _quoteInvoiceDataAccess.Get(_ => _.QuoteId != null).EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToSafeDictionaryOfLists(a => a.LocalInvoiceId, a => a.QuoteId.Value);

                // Because this is an iterator, the loop runs only as the caller enumerates, and
                // the dictionaries above are built on the first MoveNext.
                foreach (var invoice in invoiceList)
                {
                    // A null LocalCustomerId and a customer missing from the table both leave
                    // Customer null.
                    invoice.Customer = invoice.LocalCustomerId != null && customerDictionary.TryGetValue(invoice.LocalCustomerId.Value, out var value) ? value : null;
                    invoice.SectionList = quoteSectionDictionary.TryGetValue(invoice.Id, out var sectionList) ? sectionList : new List<QuoteSection>();
                    invoice.AttachmentList = invoiceAttachmentDictionary.TryGetValue(invoice.Id, out var attachmentList) ? attachmentList : new List<InvoiceAttachment>();
                    invoice.EmailList = invoiceEmailDictionary.TryGetValue(invoice.Id, out var emailList) ? emailList : new List<InvoiceEmail>();
                    invoice.TransactionList = invoiceTransactionDictionary.TryGetValue(invoice.Id, out var transactionList) ? transactionList : new List<InvoiceTransaction>();
                    invoice.JobList = invoiceJobDictionary.TryGetValue(invoice.Id, out var jobList) ? jobList : new List<int>();
                    invoice.QuoteIdList = quoteInvoiceDictionary.TryGetValue(invoice.Id, out var quoteIdList) ? quoteIdList : new List<int>();
                    invoice.QuoteGuidList = quoteDictionary.TryGetValue(invoice.Id, out var quoteGuidList) ? quoteGuidList : new List<System.Guid>();

                    yield return invoice;
                }
            }
        }

        /// <summary>
        /// Writes the invoices and brings all their children in line, returning only the count from
        /// the base invoice insert and update. The order matters. First, invoice Ids are resolved
        /// and the invoice rows written. Then each invoice's child lists are stamped with that Id
        /// and collected per invoice. Only after that is each child table compared with what is
        /// stored and changed by deletes, then inserts, then updates.
        /// </summary>
        int SaveAllChildData(IEnumerable<Invoice> invoiceList)
        {
            var rows = 0;

            // Desired child state per invoice, keyed by local invoice Id. Every processed invoice
            // gets an entry, empty when it has no children, and an empty entry makes the steps
            // below delete all stored children of that invoice. Each invoice in one call must end
            // with a distinct Id, since Dictionary.Add throws ArgumentException on a repeated key.
            var allQuoteSectionLists = new Dictionary<int, List<QuoteSection>>();
            var allInvoiceAttachmentLists = new Dictionary<int, List<InvoiceAttachment>>();
            var allInvoiceEmailLists = new Dictionary<int, List<InvoiceEmail>>();
            var allInvoiceTransactionLists = new Dictionary<int, List<InvoiceTransaction>>();
            var allInvoiceJobLists = new Dictionary<int, List<int>>();
            var allQuoteInvoiceLists = new Dictionary<int, List<QuoteInvoice>>();

            if (!invoiceList.IsNullOrEmpty())
            {
                // Snapshot of stored invoices by local Id. It decides insert versus update and,
                // through AreDifferent, skips invoices whose stored row already matches.
                var existingInvoices = GetBase().ToNullSafeDictionary(a => a.Id);
                // Server InvoiceId to local Id for stored invoices that have both. An incoming
                // invoice with Id 0 but a known InvoiceId is then matched to its stored row
                // instead of being inserted a second time.
                var invoiceMap = existingInvoices.Where(a => a.Value.InvoiceId != null && a.Value.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.Value.InvoiceId.Value, a => a.Key);
                // Server CustomerId to local customer Id, used to fill LocalCustomerId on each
                // invoice.
                var customerMap = _customerDataAccess.GetBase(_ => _.CustomerId != null && _.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.CustomerId.Value, a => a.Id);
                // Quote Guid to local quote id, built from existing quote links; localQuoteMap
                // holds the same pairs reversed. These are the only sources for translating
                // between Guid and local id, so a quote with no stored link row carrying its Guid
                // cannot be translated.
                var quoteMap = _quoteInvoiceDataAccess.GetBase(_ => _.QuoteId != null).ToNullSafeDictionary(a => a.QuoteId.Value, a => a.LocalQuoteId);
                var localQuoteMap = quoteMap.ToNullSafeDictionary(a => a.Value, a => a.Key);

                var newInvoiceList = new List<Invoice>();
                var updatedInvoiceList = new List<Invoice>();

                foreach (var invoice in invoiceList)
                {
                    var invoiceId = invoice.Id;

                    // LocalCustomerId is overwritten only when the CustomerId is known locally;
                    // otherwise the incoming value stays.
                    if (invoice.CustomerId != null && customerMap.TryGetValue(invoice.CustomerId.Value, out var _customerId))
                        invoice.LocalCustomerId = _customerId;

                    // Logic for handling the invoice map
                    if (invoiceId == 0 && invoice.InvoiceId != null && invoiceMap.TryGetValue(invoice.InvoiceId.Value, out var invId))
                    {
                        // Adopts the stored local Id. Example: incoming Id 0, InvoiceId 42, and a
                        // stored row with Id 5 and InvoiceId 42; Id becomes 5 and the invoice goes
                        // to the update check, not the insert list.
                        invoiceId = invId;
                        invoice.Id = invoiceId;
                    }

                    // An Id not found among stored invoices, including 0 when nothing matched,
                    // means insert. A found row is updated only when AreDifferent reports a
                    // change. An identical one is written neither way, but its children are still
                    // processed below.
                    if (!existingInvoices.TryGetValue(invoiceId, out var existingInvoice))
                    {
                        newInvoiceList.Add(invoice);
                    }
                    else if (invoice.AreDifferent(existingInvoice))
                    {
                        updatedInvoiceList.Add(invoice);
                    }
                }

                if (!newInvoiceList.IsNullOrEmpty())
                {
                    // Invoice rows are written before the child loop reads invoice.Id, so children
                    // pick up whatever Id the objects hold after these writes.
                    rows += base.InsertAll(newInvoiceList);
                }

                if (!updatedInvoiceList.IsNullOrEmpty())
                {
                    rows += base.UpdateAll(updatedInvoiceList);
                }

                // Second pass: stamps every child with the invoice's local Id and server InvoiceId
                // and records the desired list for each child table.
                foreach (var invoice in invoiceList)
                {
                    var id = invoice.Id;

                    if (!invoice.SectionList.IsNullOrEmpty())
                    {
                        foreach (var section in invoice.SectionList)
                        {
                            // Clearing LocalQuoteId ties the section to the invoice alone.
                            section.LocalQuoteId = null;
                            section.LocalInvoiceId = id;
                            section.InvoiceId = invoice.InvoiceId;
                        }

                        // The invoice's own list object is stored, so Ids assigned to sections
                        // during the matching below land on the invoice's own section objects.
                        allQuoteSectionLists.Add(id, invoice.SectionList);
                    }
                    else
                    {
                        allQuoteSectionLists.Add(id, new List<QuoteSection>());
                    }

                    if (!invoice.AttachmentList.IsNullOrEmpty())
                    {
                        foreach (var attachment in invoice.AttachmentList)
                        {
                            attachment.LocalInvoiceId = id;
                            attachment.InvoiceId = invoice.InvoiceId;
                        }

                        allInvoiceAttachmentLists.Add(id, invoice.AttachmentList);
                    }
                    else
                    {
                        allInvoiceAttachmentLists.Add(id, new List<InvoiceAttachment>());
                    }

                    if (!invoice.EmailList.IsNullOrEmpty())
                    {
                        foreach (var email in invoice.EmailList)
                        {
                            email.LocalInvoiceId = id;
                            email.InvoiceId = invoice.InvoiceId;
                        }

                        allInvoiceEmailLists.Add(id, invoice.EmailList);
                    }
                    else
                    {
                        allInvoiceEmailLists.Add(id, new List<InvoiceEmail>());
                    }

                    if (!invoice.TransactionList.IsNullOrEmpty())
                    {
                        foreach (var transaction in invoice.TransactionList)
                        {
                            transaction.LocalInvoiceId = id;
                            transaction.InvoiceId = invoice.InvoiceId;
                        }

                        allInvoiceTransactionLists.Add(id, invoice.TransactionList);
                    }
                    else
                    {
                        allInvoiceTransactionLists.Add(id, new List<InvoiceTransaction>());
                    }

                    // JobList already holds plain job ids; the InvoiceJob rows themselves are
                    // built later.
                    if (!invoice.JobList.IsNullOrEmpty())
                    {
                        allInvoiceJobLists.Add(id, invoice.JobList);
                    }
                    else
                    {
                        allInvoiceJobLists.Add(id, new List<int>());
                    }

                    // Desired quote links are built from both QuoteGuidList and QuoteIdList. Guids
                    // are tried first, and only Guids present in quoteMap become links. Then each
                    // local quote id not already covered is added, with its Guid from
                    // localQuoteMap or null. Example: QuoteGuidList [G1], QuoteIdList [7, 9],
                    // quoteMap {G1→7} give links (G1,7) and (null,9); 7 is skipped the second
                    // time, and an unknown Guid would be dropped.
                    var quoteInvoiceList = new List<QuoteInvoice>();

                    if (!invoice.QuoteGuidList.IsNullOrEmpty())
                    {
                        foreach (var quoteGuid in invoice.QuoteGuidList)
                        {
                            if (quoteMap.TryGetValue(quoteGuid, out var localQuoteId))
                            {
                                quoteInvoiceList.Add(new QuoteInvoice
                                {
                                    InvoiceId = invoice.InvoiceId,
                                    LocalInvoiceId = id,
                                    QuoteId = quoteGuid,
                                    LocalQuoteId = localQuoteId
                                });
                            }
                        }
                    }

                    // Local quote ids already covered by a Guid link, so the QuoteIdList pass does
                    // not add a second link for the same quote.
                    var quoteIdHashSet = quoteInvoiceList.Select(a => a.LocalQuoteId).ToHashSet();
                    if (!invoice.QuoteIdList.IsNullOrEmpty())
                    {
                        foreach (var quoteId in invoice.QuoteIdList)
                        {
                            if (!quoteIdHashSet.Contains(quoteId))
                            {
                                if (localQuoteMap.TryGetValue(quoteId, out var id2))
                                {
                                    quoteInvoiceList.Add(new QuoteInvoice
                                    {
                                        InvoiceId = invoice.InvoiceId,
                                        LocalInvoiceId = id,
                                        QuoteId = id2,
                                        LocalQuoteId = quoteId
                                    });
                                }
                                else
                                {
                                    quoteInvoiceList.Add(new QuoteInvoice { InvoiceId = invoice.InvoiceId, LocalInvoiceId = id, QuoteId = null, LocalQuoteId = quoteId });
                                }
                            }
                        }
                    }

                    allQuoteInvoiceLists.Add(id, quoteInvoiceList);
                }
            }

            // Stored sections are grouped by LocalInvoiceId, and an invoice with no stored
            // sections has all its incoming sections inserted. Otherwise, incoming sections with
            // Id 0 are first matched to stored ones so they keep their row. Then stored sections
            // not kept are deleted, unmatched incoming ones are inserted and the rest are updated.
            if (!allQuoteSectionLists.IsNullOrEmpty())
            {
                var invoiceSectionMap = _quoteSectionDataAccess
                    .GetBase(_ => _.LocalInvoiceId != null)
                    .ToSafeDictionaryOfLists(a => a.LocalInvoiceId.Value);

                var quoteSectionNewList = new List<QuoteSection>();
                var quoteSectionUpdatedList = new List<QuoteSection>();
                var quoteSectionDeletedList = new List<QuoteSection>();

                foreach (var keyValuePair in allQuoteSectionLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var sectionList = keyValuePair.Value;

                    if (!invoiceSectionMap.TryGetValue(invoiceId, out var oldSectionList))
                    {
                        foreach (var s in sectionList) quoteSectionNewList.Add(s);
                        continue;
                    }

                    foreach (var section in sectionList)
                    {
                        // A non-placeholder section with Id 0 is matched by SectionId; when none
                        // matches it keeps Id 0 and is inserted below as new.
                        if (section.Id == 0 && section.IsPlaceHolder == false && section.SectionId != null)
                        {
                            var oldSection = oldSectionList.FirstOrDefault(a => a.SectionId == section.SectionId);

                            if (oldSection == null)
                            {
                                continue;
                            }

                            section.Id = oldSection.Id;
                        }
                        else if (section.Id == 0 && section.IsPlaceHolder)
                        {
                            // Placeholders are matched by Order among stored placeholders. A
                            // section with Id 0 that is neither a placeholder nor has a SectionId
                            // falls through both branches and is inserted.
                            var oldSection = oldSectionList.FirstOrDefault(a => a.IsPlaceHolder && a.Order == section.Order);
                            
                            if (oldSection != null)
                            {
                                section.Id = oldSection.Id;
                            }
                        }
                    }

                    // Any stored section whose Id is not among the incoming Ids is deleted, so
                    // leaving a section out of SectionList removes it.
                    var sectionIdHashSet = sectionList.Select(a => a.Id).ToHashSet();
                    foreach (var oldSection in oldSectionList)
                    {
                        if (!sectionIdHashSet.Contains(oldSection.Id))
                        {
                            quoteSectionDeletedList.Add(oldSection);
                        }
                    }

                    var oldSectionIdHashSet = oldSectionList.Select(a => a.Id).ToHashSet();
                    // Incoming sections whose Id is stored for this invoice are updated without an
                    // AreDifferent check; all others, including those still at Id 0, are inserted.
                    foreach (var section in sectionList)
                    {
                        if (!oldSectionIdHashSet.Contains(section.Id))
                        {
                            quoteSectionNewList.Add(section);
                        }
                        else
                        {
                            quoteSectionUpdatedList.Add(section);
                        }
                    }
                }

                // Each child table is written as deletes, then inserts, then updates, each as one
                // batch across all invoices in the call.
                if (!quoteSectionDeletedList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.DeleteAll(quoteSectionDeletedList);
                }

                if (!quoteSectionNewList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.InsertAll(quoteSectionNewList);
                }

                if (!quoteSectionUpdatedList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.UpdateAll(quoteSectionUpdatedList);
                }
            }

            // Attachments are matched by AttachmentId rather than by row Id. A stored attachment
            // whose AttachmentId is missing from the incoming list is deleted, an incoming one
            // with a new AttachmentId is inserted, and the rest are updated. The whole attachment
            // table is read to build the map.
            if (!allInvoiceAttachmentLists.IsNullOrEmpty())
            {
                var invoiceAttachmentMap = _invoiceAttachmentDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalInvoiceId);

                var invoiceAttachmentNewList = new List<InvoiceAttachment>();
                var invoiceAttachmentUpdatedList = new List<InvoiceAttachment>();
                var invoiceAttachmentDeletedList = new List<InvoiceAttachment>();

                foreach (var keyValuePair in allInvoiceAttachmentLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var attachmentList = keyValuePair.Value;

                    if (!invoiceAttachmentMap.TryGetValue(invoiceId, out var oldAttachmentList))
                    {
                        foreach (var a in attachmentList) invoiceAttachmentNewList.Add(a);
                        continue;
                    }

                    var newAttachment = attachmentList.Select(a => a.AttachmentId).ToHashSet();
                    foreach (var oldAttachment in oldAttachmentList)
                    {
                        if (!newAttachment.Contains(oldAttachment.AttachmentId))
                        {
                            invoiceAttachmentDeletedList.Add(oldAttachment);
                        }
                    }

                    var oldAttachmentHashSet = oldAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                    foreach (var attachment in attachmentList)
                    {
                        if (!oldAttachmentHashSet.Contains(attachment.AttachmentId))
                        {
                            invoiceAttachmentNewList.Add(attachment);
                        }
                        else
                        {
                            // First cannot come up empty here, since the AttachmentId was found in
                            // the stored list. Copying its Id lets UpdateAll target the existing
                            // row when the incoming object has Id 0.
                            if (attachment.Id == 0) attachment.Id = oldAttachmentList.First(a => a.AttachmentId == attachment.AttachmentId).Id;
                            invoiceAttachmentUpdatedList.Add(attachment);
                        }
                    }
                }

                if (!invoiceAttachmentDeletedList.IsNullOrEmpty())
                {
                    _invoiceAttachmentDataAccess.DeleteAll(invoiceAttachmentDeletedList);
                }

                if (!invoiceAttachmentNewList.IsNullOrEmpty())
                {
                    _invoiceAttachmentDataAccess.InsertAll(invoiceAttachmentNewList);
                }

                if (!invoiceAttachmentUpdatedList.IsNullOrEmpty())
                {
                    _invoiceAttachmentDataAccess.UpdateAll(invoiceAttachmentUpdatedList);
                }
            }

            // Incoming emails with Id 0 are first matched to stored ones by their Email value, and
            // the comparison then runs on row Id. Unmatched emails are inserted, and matched ones
            // are updated only when AreDifferent reports a change.
            if (!allInvoiceEmailLists.IsNullOrEmpty())
            {
                var invoiceEmailMap = _invoiceEmailDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalInvoiceId);

                var invoiceEmailNewList = new List<InvoiceEmail>();
                var invoiceEmailUpdatedList = new List<InvoiceEmail>();
                var invoiceEmailDeletedList = new List<InvoiceEmail>();

                foreach (var keyValuePair in allInvoiceEmailLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var emailList = keyValuePair.Value;

                    if (!invoiceEmailMap.TryGetValue(invoiceId, out var oldEmailList))
                    {
                        foreach (var e in emailList) invoiceEmailNewList.Add(e);
                        continue;
                    }

                    foreach (var email in emailList)
                    {
                        if (email.Id == 0)
                        {
                            if (email.Email != null)
                            {
                                // When several stored emails share the value, the first is taken.
                                var oldEmail = oldEmailList.FirstOrDefault(a => a.Email == email.Email);
                                if (oldEmail != null)
                                {
                                    email.Id = oldEmail.Id;
                                }
                            }
                        }
                    }

                    var emailIdHashSet = emailList.Select(a => a.Id).ToHashSet();
                    foreach (var oldEmail in oldEmailList)
                    {
                        if (!emailIdHashSet.Contains(oldEmail.Id))
                        {
                            invoiceEmailDeletedList.Add(oldEmail);
                        }
                    }

                    // Incoming emails still at Id 0 find no stored row here and go to the insert
                    // list.
                    var oldEmailIdMap = oldEmailList.ToDictionary(a => a.Id);
                    foreach (var email in emailList)
                    {
                        if (!oldEmailIdMap.TryGetValue(email.Id, out var oldEmail))
                        {
                            invoiceEmailNewList.Add(email);
                        }
                        else if (oldEmail.AreDifferent(email))
                        {
                            invoiceEmailUpdatedList.Add(email);
                        }
                    }
                }

                if (!invoiceEmailDeletedList.IsNullOrEmpty())
                {
                    _invoiceEmailDataAccess.DeleteAll(invoiceEmailDeletedList);
                }

                if (!invoiceEmailNewList.IsNullOrEmpty())
                {
                    _invoiceEmailDataAccess.InsertAll(invoiceEmailNewList);
                }

                if (!invoiceEmailUpdatedList.IsNullOrEmpty())
                {
                    _invoiceEmailDataAccess.UpdateAll(invoiceEmailUpdatedList);
                }
            }

            // Transactions follow the same pattern as emails, with InvoiceTransactionId as the
            // match key for rows at Id 0 and AreDifferent deciding updates.
            if (!allInvoiceTransactionLists.IsNullOrEmpty())
            {
                var invoiceTransactionMap = _invoiceTransactionDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalInvoiceId);

                var invoiceTransactionNewList = new List<InvoiceTransaction>();
                var invoiceTransactionUpdatedList = new List<InvoiceTransaction>();
                var invoiceTransactionDeletedList = new List<InvoiceTransaction>();

                foreach (var keyValuePair in allInvoiceTransactionLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var transactionList = keyValuePair.Value;

                    if (!invoiceTransactionMap.TryGetValue(invoiceId, out var oldTransactionList))
                    {
                        foreach (var t in transactionList) invoiceTransactionNewList.Add(t);
                        continue;
                    }

                    foreach (var transaction in transactionList)
                    {
                        if (transaction.Id == 0)
                        {
                            if (transaction.InvoiceTransactionId != null)
                            {
                                var oldTransaction = oldTransactionList.FirstOrDefault(a => a.InvoiceTransactionId == transaction.InvoiceTransactionId);
                                if (oldTransaction != null)
                                {
                                    transaction.Id = oldTransaction.Id;
                                }
                            }
                        }
                    }

                    var transactionIdHashSet = transactionList.Select(a => a.Id).ToHashSet();
                    foreach (var oldTransaction in oldTransactionList)
                    {
                        if (!transactionIdHashSet.Contains(oldTransaction.Id))
                        {
                            invoiceTransactionDeletedList.Add(oldTransaction);
                        }
                    }

                    var oldTransactionIdMap = oldTransactionList.ToDictionary(a => a.Id);
                    foreach (var transaction in transactionList)
                    {
                        if (!oldTransactionIdMap.TryGetValue(transaction.Id, out var oldTransaction))
                        {
                            invoiceTransactionNewList.Add(transaction);
                        }
                        else if (oldTransaction.AreDifferent(transaction))
                        {
                            invoiceTransactionUpdatedList.Add(transaction);
                        }
                    }
                }

                if (!invoiceTransactionDeletedList.IsNullOrEmpty())
                {
                    _invoiceTransactionDataAccess.DeleteAll(invoiceTransactionDeletedList);
                }

                if (!invoiceTransactionNewList.IsNullOrEmpty())
                {
                    _invoiceTransactionDataAccess.InsertAll(invoiceTransactionNewList);
                }

                if (!invoiceTransactionUpdatedList.IsNullOrEmpty())
                {
                    _invoiceTransactionDataAccess.UpdateAll(invoiceTransactionUpdatedList);
                }
            }

            // Job links are only added or removed, never updated. Stored InvoiceJob rows are
            // grouped by their InvoiceId column, which holds the local invoice Id, and compared by
            // JobId. New rows are created with IsSynced true and IsDeleted false.
            if (!allInvoiceJobLists.IsNullOrEmpty())
            {
                var invoiceJobMap = _invoiceJobDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.InvoiceId);

                var invoiceJobNewList = new List<InvoiceJob>();
                var invoiceJobDeletedList = new List<InvoiceJob>();

                foreach (var keyValuePair in allInvoiceJobLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var jobIdList = keyValuePair.Value;

                    if (!invoiceJobMap.TryGetValue(invoiceId, out var oldJobIdList))
                    {
                        foreach (var t in jobIdList)
                            invoiceJobNewList.Add(new InvoiceJob
                            {
                                JobId = t,
                                InvoiceId = invoiceId,
                                IsSynced = true,
                                IsDeleted = false
                            });
                        continue;
                    }

                    // Example: stored jobs {3, 4} and incoming [4, 5]; the row for 3 is deleted, a
                    // row for 5 is inserted and 4 is left alone.
                    var jobIdHashSet = jobIdList.ToHashSet();
                    foreach (var oldJobId in oldJobIdList)
                    {
                        if (!jobIdHashSet.Contains(oldJobId.JobId))
                        {
                            invoiceJobDeletedList.Add(oldJobId);
                        }
                    }

                    var oldJobIdHashSet = oldJobIdList.Select(a => a.JobId).ToHashSet();
                    foreach (var jobId in jobIdList)
                    {
                        if (!oldJobIdHashSet.Contains(jobId))
                        {
                            invoiceJobNewList.Add(new InvoiceJob { JobId = jobId, InvoiceId = invoiceId, IsSynced = true, IsDeleted = false });
                        }
                    }
                }

                // As with the other tables, deletes run before inserts.
                if (!invoiceJobDeletedList.IsNullOrEmpty())
                {
                    _invoiceJobDataAccess.DeleteAll(invoiceJobDeletedList);
                }

                if (!invoiceJobNewList.IsNullOrEmpty())
                {
                    _invoiceJobDataAccess.InsertAll(invoiceJobNewList);
                }
            }

            // Quote links are compared by LocalQuoteId only. Stored links whose local quote id is
            // not in the desired list are deleted, and missing ones are created fresh with
            // IsSynced true and IsDeleted false. Links present on both sides are left as stored.
            if (!allQuoteInvoiceLists.IsNullOrEmpty())
            {
                var quoteInvoiceMap = _quoteInvoiceDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalInvoiceId);

                var quoteInvoiceNewList = new List<QuoteInvoice>();
                var quoteInvoiceDeletedList = new List<QuoteInvoice>();

                foreach (var keyValuePair in allQuoteInvoiceLists)
                {
                    var invoiceId = keyValuePair.Key;
                    var quoteInvoiceList = keyValuePair.Value;

                    if (!quoteInvoiceMap.TryGetValue(invoiceId, out var oldQuoteInvoiceList))
                    {
                        // New rows are fresh copies of the links built earlier, with
                        // LocalInvoiceId taken from the dictionary key.
                        foreach (var t in quoteInvoiceList)
                            quoteInvoiceNewList.Add(new QuoteInvoice
                            {
                                LocalQuoteId = t.LocalQuoteId,
                                QuoteId = t.QuoteId,
                                LocalInvoiceId = invoiceId,
                                InvoiceId = t.InvoiceId,
                                IsSynced = true,
                                IsDeleted = false
                            });
                        continue;
                    }

                    var quoteIdHashSet = quoteInvoiceList.Select(a => a.LocalQuoteId).ToHashSet();
                    foreach (var oldQuoteId in oldQuoteInvoiceList)
                    {
                        if (!quoteIdHashSet.Contains(oldQuoteId.LocalQuoteId))
                        {
                            quoteInvoiceDeletedList.Add(oldQuoteId);
                        }
                    }

                    var oldQuoteIdHashSet = oldQuoteInvoiceList.Select(a => a.LocalQuoteId).ToHashSet();
                    foreach (var quoteId in quoteInvoiceList)
                    {
                        if (!oldQuoteIdHashSet.Contains(quoteId.LocalQuoteId))
                        {
                            quoteInvoiceNewList.Add(new QuoteInvoice
                            {
                                LocalQuoteId = quoteId.LocalQuoteId,
                                QuoteId = quoteId.QuoteId,
                                LocalInvoiceId = invoiceId,
                                InvoiceId = quoteId.InvoiceId,
                                IsSynced = true,
                                IsDeleted = false
                            });
                        }
                    }
                }

                if (!quoteInvoiceDeletedList.IsNullOrEmpty())
                {
                    _quoteInvoiceDataAccess.DeleteAll(quoteInvoiceDeletedList);
                }

                if (!quoteInvoiceNewList.IsNullOrEmpty())
                {
                    _quoteInvoiceDataAccess.InsertAll(quoteInvoiceNewList);
                }
            }

            // Only invoice rows are counted; the child writes above do not add to rows.
            return rows;
        }

        /// <summary>
        /// Removes invoices and all their child rows, children first and invoice rows last,
        /// returning the count from the base delete of the invoices.
        /// </summary>
        int DeleteAllChildData(IEnumerable<Invoice> invoiceList)
        {
            var rows = 0;

            if (!invoiceList.IsNullOrEmpty())
            {
                // Server InvoiceId to local Id, so an invoice passed with Id 0 but a known
                // InvoiceId is still found and its children removed.
                var invoiceMap = GetBase(_ => _.InvoiceId != null)
                    .ToNullSafeDictionary(a => a.InvoiceId.Value, a => a.Id);

                foreach (var invoice in invoiceList)
                {
                    if (invoice.Id == 0 && invoice.InvoiceId != null && invoiceMap.TryGetValue(invoice.InvoiceId.Value, out var id))
                    {
                        invoice.Id = id;
                    }
                }

                // Ids that stay 0 after the lookup enter the set as 0.
                var invoiceIdHashSet = invoiceList.Select(a => a.Id).ToHashSet();

                if (!invoiceIdHashSet.IsNullOrEmpty())
                {
                    // Same count-based choice as in GetAllChildData, but the limit comes from the
                    // attachment accessor, and quote sections again always use the in-memory
                    // filter.
                    var isBelowInLimit = invoiceIdHashSet.Count < _invoiceAttachmentDataAccess.InClauseLimit();

                    var quoteSectionList = _quoteSectionDataAccess
                        .GetBase(_ => _.LocalInvoiceId != null)
                        .EmptyIfNull()
                        .Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId.Value))
                        .ToList();
                    if (!quoteSectionList.IsNullOrEmpty()) _quoteSectionDataAccess.DeleteAll(quoteSectionList);

                    var invoiceAttachmentList = isBelowInLimit ? _invoiceAttachmentDataAccess.GetBase(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToNullSafeList() : _invoiceAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToList();
                    if (!invoiceAttachmentList.IsNullOrEmpty()) _invoiceAttachmentDataAccess.DeleteAll(invoiceAttachmentList);

                    var invoiceEmailList = isBelowInLimit ? _invoiceEmailDataAccess.GetBase(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToNullSafeList() : _invoiceEmailDataAccess.GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToList();
                    if (!invoiceEmailList.IsNullOrEmpty()) _invoiceEmailDataAccess.DeleteAll(invoiceEmailList);

                    var invoiceTransactionList = isBelowInLimit ? _invoiceTransactionDataAccess.GetBase(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToNullSafeList() : _invoiceTransactionDataAccess.GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToList();
                    if (!invoiceTransactionList.IsNullOrEmpty()) _invoiceTransactionDataAccess.DeleteAll(invoiceTransactionList);

                    var invoiceJobList = isBelowInLimit ? _invoiceJobDataAccess.GetBase(_ => invoiceIdHashSet.Contains(_.InvoiceId)).ToNullSafeList() : _invoiceJobDataAccess.GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.InvoiceId)).ToList();
                    if (!invoiceJobList.IsNullOrEmpty()) _invoiceJobDataAccess.DeleteAll(invoiceJobList);

                    var quoteInvoiceList = isBelowInLimit ? _quoteInvoiceDataAccess.GetBase(_ => invoiceIdHashSet.Contains(_.LocalInvoiceId)).ToNullSafeList() : _quoteInvoiceDataAccess.GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.LocalInvoiceId)).ToList();
                    if (!quoteInvoiceList.IsNullOrEmpty()) _quoteInvoiceDataAccess.DeleteAll(quoteInvoiceList);

                    // Invoice rows are read again by local Id instead of deleting the passed
                    // objects directly, so only invoices actually stored are deleted and counted.
                    var invoices = isBelowInLimit ? GetBase(_ => invoiceIdHashSet.Contains(_.Id)).ToNullSafeList() : GetBase().EmptyIfNull().Where(a => invoiceIdHashSet.Contains(a.Id)).ToList();
                    if (!invoices.IsNullOrEmpty()) rows += base.DeleteAll(invoices);
                }
            }

            return rows;
        }
    }
}
