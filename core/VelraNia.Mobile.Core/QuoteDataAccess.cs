/*
 * Loads and saves quotes together with their customer, sections, requested changes, attachments,
 * emails and linked job ids, layered over a SQLite-backed base accessor. Each read override passes
 * the base rows through GetChildData or GetAllChildData, which attach child records fetched
 * through the injected accessors. Insert, InsertAll, Update and UpdateAll all funnel into
 * SaveAllChildData, which upserts the quote rows through the base class and then reconciles each
 * child table against what is stored by inserting, updating and deleting rows. Delete and
 * DeleteAll funnel into DeleteAllChildData, which removes child rows before quote rows. Quotes and
 * children carry both a local Id and a separate QuoteId, and matching between the two drives most
 * of the logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    public class QuoteDataAccess : SharedSQLiteDataAccess<Quote>
    {
        /// <summary>
        /// Child accessors. Sections, requested changes, attachments and emails point back to a
        /// quote through LocalQuoteId, while job link rows use their QuoteId column to hold the
        /// quote's local Id, as the QuoteJob rows built in SaveAllChildData show.
        /// </summary>
        private readonly IDataAccess<QuoteSection> _quoteSectionDataAccess;
        private readonly IDataAccess<QuoteRequestedChange> _quoteRequestedChangeDataAccess;
        private readonly IDataAccess<QuoteAttachment> _quoteAttachmentDataAccess;
        private readonly IDataAccess<QuoteEmail> _quoteEmailDataAccess;
        private readonly IDataAccess<QuoteJob> _quoteJobDataAccess;
        /// <summary>
        /// Used on reads to turn LocalCustomerId into a Customer object, and on saves to map a
        /// quote's CustomerId to the local Id of the stored customer.
        /// </summary>
        private readonly IDataAccess<Customer> _customerDataAccess;

        public QuoteDataAccess(IVelraNiaDatabase db, IDataAccess<QuoteSection> quoteSectionDataAccess, IDataAccess<QuoteRequestedChange> quoteRequestedChangeDataAccess, IDataAccess<QuoteAttachment> quoteAttachmentDataAccess, IDataAccess<QuoteEmail> quoteEmailDataAccess, IDataAccess<QuoteJob> quoteJobDataAccess, IDataAccess<Customer> customerDataAccess)
            : base(db)
        {
            _quoteSectionDataAccess = quoteSectionDataAccess;
            _quoteRequestedChangeDataAccess = quoteRequestedChangeDataAccess;
            _quoteAttachmentDataAccess = quoteAttachmentDataAccess;
            _quoteEmailDataAccess = quoteEmailDataAccess;
            _quoteJobDataAccess = quoteJobDataAccess;
            _customerDataAccess = customerDataAccess;
        }

        /// <summary>
        /// ToList reads the base rows immediately, because GetAllChildData walks the list twice:
        /// once for the id set and once to fill each quote. The returned sequence is an iterator,
        /// so the child queries run when the caller first enumerates it and run again on each
        /// re-enumeration.
        /// </summary>
        public override IEnumerable<Quote> Get()
        {
            var quoteList = base.Get().ToList();

            return GetAllChildData(quoteList);
        }

        /// <summary>
        /// The predicate filters only quote rows; children are then loaded just for the quotes that
        /// matched.
        /// </summary>
        public override IEnumerable<Quote> Get(System.Linq.Expressions.Expression<Func<Quote, bool>> predicate)
        {
            var quoteList = base.Get(predicate).ToList();

            return GetAllChildData(quoteList);
        }

        /// <summary>
        /// Uses per-quote child queries rather than the bulk path. A null result from the base Find
        /// is passed through unchanged.
        /// </summary>
        public override Quote Find(System.Linq.Expressions.Expression<Func<Quote, bool>> predicate)
        {
            var quote = base.Find(predicate);

            return GetChildData(quote);
        }

        /// <summary>
        /// Insert does not force an insert: SaveAllChildData decides per quote, so a quote already
        /// stored under the same Id, or with Id 0 and a matching QuoteId, is updated instead. The
        /// result is the number of quote rows written, excluding child rows, and is 0 when the
        /// stored quote is unchanged.
        /// </summary>
        public override int Insert(Quote quote)
        {
            if (quote == null)
            {
                return 0;
            }

            var quoteList = new List<Quote>
            {
                quote
            };

            return SaveAllChildData(quoteList);
        }

        /// <summary>
        /// Null or empty input returns 0 without reading or writing anything.
        /// </summary>
        public override int InsertAll(IEnumerable<Quote> quoteList)
        {
            if (quoteList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(quoteList.ToList());
        }

        /// <summary>
        /// Behaves exactly like Insert: a quote with no stored match is inserted rather than
        /// rejected.
        /// </summary>
        public override int Update(Quote quote)
        {
            if (quote == null)
            {
                return 0;
            }

            var quoteList = new List<Quote>
            {
                quote
            };

            return SaveAllChildData(quoteList);
        }

        public override int UpdateAll(IEnumerable<Quote> quoteIEnumerable)
        {
            if (quoteIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var quoteList = quoteIEnumerable.ToList();

            return SaveAllChildData(quoteList);
        }

        /// <summary>
        /// Routed through the DeleteAll override so that a single delete also removes the quote's
        /// child rows.
        /// </summary>
        public override int Delete(Quote quote)
        {
            if (quote == null)
            {
                return 0;
            }

            var quoteList = new List<Quote>
            {
                quote
            };

            return DeleteAll(quoteList);
        }

        /// <summary>
        /// Materialised once because DeleteAllChildData walks the quotes twice: once to resolve Ids
        /// and once to build the id set.
        /// </summary>
        public override int DeleteAll(IEnumerable<Quote> quoteIEnumerable)
        {
            if (quoteIEnumerable.IsNullOrEmpty())
            {
                return 0;
            }

            var quoteList = quoteIEnumerable.ToList();

            return DeleteAllChildData(quoteList);
        }

        /// <summary>
        /// Issues one Find for the customer and one Get per child type, each filtered by this
        /// quote's local Id. Every child list comes back non-null through ToNullSafeList. When
        /// LocalCustomerId is null, Customer keeps whatever the loaded row already held, unlike the
        /// bulk path, which clears it.
        /// </summary>
        private Quote GetChildData(Quote quote)
        {
            if (quote != null)
            {
                if (quote.LocalCustomerId.HasValue)
                {
                    quote.Customer = _customerDataAccess.Find(_ => _.Id == quote.LocalCustomerId.Value);
                }
                quote.SectionList = _quoteSectionDataAccess.Get(_ => _.LocalQuoteId == quote.Id).ToNullSafeList();
                quote.RequestedChangeList = _quoteRequestedChangeDataAccess.Get(_ => _.LocalQuoteId == quote.Id).ToNullSafeList();
                quote.AttachmentList = _quoteAttachmentDataAccess.Get(_ => _.LocalQuoteId == quote.Id).ToNullSafeList();
                quote.EmailList = _quoteEmailDataAccess.Get(_ => _.LocalQuoteId == quote.Id).ToNullSafeList();
                // Job links are matched on QuoteId, which SaveAllChildData fills with the quote's
                // local Id. Only the JobId values are kept, so JobList is a plain list of ints.
                quote.JobList = _quoteJobDataAccess.Get(_ => _.QuoteId == quote.Id).EmptyIfNull().Select(a => a.JobId).ToList();
            }

            return quote;
        }

        /// <summary>
        /// Bulk counterpart of GetChildData: one query per child type for the whole batch, grouped
        /// into dictionaries keyed by local quote Id, then each quote is filled from those
        /// dictionaries. Because this is an iterator method, none of the body runs until
        /// enumeration begins.
        /// </summary>
        private IEnumerable<Quote> GetAllChildData(IEnumerable<Quote> quoteList)
        {
            var quoteIdHashSet = quoteList.Select(a => a.Id).ToHashSet();
            // Reads every customer, not only those the quotes reference, so lookups below are
            // in-memory dictionary hits.
            var customerDictionary = _customerDataAccess.Get().ToNullSafeDictionary(a => a.Id);
            // Example: if InClauseLimit() returned 500 and the batch held 120 quotes, 120 < 500,
            // so the child queries hand Get a predicate built on the id set. With 500 or more
            // quotes, every row of each child table is read and filtered in memory. The limit is
            // taken from the section accessor but is applied to the other four child types.
            var useInClause = quoteIdHashSet.Count < _quoteSectionDataAccess.InClauseLimit();
            // Sections ignore useInClause: every section with a non-null LocalQuoteId is read and
            // filtered in memory. LocalQuoteId is nullable here, which is why .Value is used only
            // after the null filter.
            var quoteSectionDictionary = _quoteSectionDataAccess.Get(_ => _.LocalQuoteId != null).EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId.Value)).ToSafeDictionaryOfLists(a => a.LocalQuoteId.Value);
            var quoteRequestedChangeDictionary = useInClause ? _quoteRequestedChangeDataAccess.Get(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId) : _quoteRequestedChangeDataAccess.Get().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId);
            var quoteAttachmentDictionary = useInClause ? _quoteAttachmentDataAccess.Get(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId) : _quoteAttachmentDataAccess.Get().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId);
            var quoteEmailDictionary = useInClause ? _quoteEmailDataAccess.Get(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId) : _quoteEmailDataAccess.Get().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToSafeDictionaryOfLists(a => a.LocalQuoteId);
            var quoteJobDictionary = useInClause ? _quoteJobDataAccess.Get(_ => quoteIdHashSet.Contains(_.QuoteId)).ToSafeDictionaryOfLists(a => a.QuoteId, a => a.JobId) : _quoteJobDataAccess.Get().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.QuoteId)).ToSafeDictionaryOfLists(a => a.QuoteId, a => a.JobId);

            foreach (var quote in quoteList)
            {
                var quoteId = quote.Id;

                // quoteCopy refers to the same object as quote, so the assignments below change
                // the instances held in quoteList, and the yielded quote carries them.
                var quoteCopy = quote;
                if (quote.LocalCustomerId.HasValue && customerDictionary.TryGetValue(quote.LocalCustomerId.Value, out var customer))
                {
                    quoteCopy.Customer = customer;
                }
                else
                {
                    // Customer is cleared both when the quote has no link and when the linked
                    // customer no longer exists.
                    quoteCopy.Customer = null;
                }
                if (quoteSectionDictionary.TryGetValue(quoteId, out var quoteSectionList))
                {
                    quoteCopy.SectionList = quoteSectionList;
                }
                else
                {
                    // Every child property falls back to a new empty list, so quotes from this
                    // path never have null child lists.
                    quoteCopy.SectionList = new List<QuoteSection>();
                }

                if (quoteRequestedChangeDictionary.TryGetValue(quoteId, out var quoteRequestedChangeList))
                {
                    quoteCopy.RequestedChangeList = quoteRequestedChangeList;
                }
                else
                {
                    quoteCopy.RequestedChangeList = new List<QuoteRequestedChange>();
                }

                if (quoteAttachmentDictionary.TryGetValue(quoteId, out var quoteAttachmentList))
                {
                    quoteCopy.AttachmentList = quoteAttachmentList;
                }
                else
                {
                    quoteCopy.AttachmentList = new List<QuoteAttachment>();
                }

                if (quoteEmailDictionary.TryGetValue(quoteId, out var quoteEmailList))
                {
                    quoteCopy.EmailList = quoteEmailList;
                }
                else
                {
                    quoteCopy.EmailList = new List<QuoteEmail>();
                }

                if (quoteJobDictionary.TryGetValue(quoteId, out var quoteJobList))
                {
                    quoteCopy.JobList = quoteJobList;
                }
                else
                {
                    quoteCopy.JobList = new List<int>();
                }

                yield return quote;
            }
        }

        /// <summary>
        /// Works in two phases. First it resolves each quote's customer and local Id, splits the
        /// quotes into insert and update batches against every stored quote, then stamps each child
        /// list with its quote's Ids and records it by local quote Id. Second, it reconciles each
        /// child type against stored rows by matching, deleting, inserting and updating. Children
        /// are reconciled even for quotes that needed no write.
        /// </summary>
        private int SaveAllChildData(IEnumerable<Quote> quoteList)
        {
            // Counts only quote rows written by base.InsertAll and base.UpdateAll; child writes
            // are not added.
            var effectedRows = 0;

            var sectionSaveDictionary = new Dictionary<int, List<QuoteSection>>();
            var quoteRequestedChangeSaveDictionary = new Dictionary<int, List<QuoteRequestedChange>>();
            var quoteAttachmentSaveDictionary = new Dictionary<int, List<QuoteAttachment>>();
            var quoteEmailSaveDictionary = new Dictionary<int, List<QuoteEmail>>();
            var quoteJobSaveDictionary = new Dictionary<int, List<int>>();
            if (!quoteList.IsNullOrEmpty())
            {
                // Every stored quote is loaded and keyed by local Id to decide between insert and
                // update.
                var quoteDictionary = GetBase().ToNullSafeDictionary(a => a.Id);
                // Maps QuoteId to local Id for stored quotes that have both, so an incoming quote
                // with Id 0 can be matched to the row already saved under the same QuoteId.
                var quoteIdDictionary = quoteDictionary.Where(a => a.Value.QuoteId.HasValue && a.Value.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.Value.QuoteId.Value, a => a.Key);
                // Maps each stored customer's CustomerId to its local Id.
                var customerDictionary = _customerDataAccess.GetBase(_ => _.CustomerId != null && _.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.CustomerId.Value, a => a.Id);
                var insertList = new List<Quote>();
                var updateList = new List<Quote>();
                foreach (var quote in quoteList)
                {
                    var quoteId = quote.Id;
                    if (quote.CustomerId.HasValue)
                    {
                        // When no stored customer has this CustomerId, LocalCustomerId keeps
                        // whatever value the quote already had.
                        if (customerDictionary.TryGetValue(quote.CustomerId.Value, out var localCustomerId))
                        {
                            quote.LocalCustomerId = localCustomerId;
                        }
                    }
                    // Example: incoming Id 0 with QuoteId 42, and stored row Id 7 with QuoteId 42.
                    // Then quoteId becomes 7, quote.Id is set to 7, and the quote is compared with
                    // row 7. Without a match the Id stays 0 and, unless a stored row is keyed 0,
                    // the quote goes to insertList.
                    if (quoteId == 0)
                    {
                        if (quote.QuoteId.HasValue)
                        {
                            if (quoteIdDictionary.TryGetValue(quote.QuoteId.Value, out var localQuoteId))
                            {
                                quoteId = localQuoteId;
                                quote.Id = quoteId;
                            }
                        }
                    }
                    if (!quoteDictionary.TryGetValue(quoteId, out var existingQuote))
                    {
                        insertList.Add(quote);
                    }
                    else if (existingQuote.AreDifferent(quote))
                    {
                        updateList.Add(quote);
                    }
                }

                if (!insertList.IsNullOrEmpty())
                {
                    // base.InsertAll and base.UpdateAll bypass this class's overrides, which would
                    // otherwise re-enter SaveAllChildData. The child loop below reads quote.Id
                    // after these calls, so child rows get whatever Id each quote holds once the
                    // base writes return.
                    effectedRows = effectedRows + base.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    effectedRows = effectedRows + base.UpdateAll(updateList);
                }

                // Every input quote gets an entry in each child dictionary, even when its list is
                // null or empty. An empty entry means every stored child of that type for the
                // quote is deleted below, so saving a quote without its children loaded wipes
                // them. Dictionary.Add throws ArgumentException if two input quotes hold the same
                // Id at this point.
                foreach (var quote in quoteList)
                {
                    var quoteId = quote.Id;

                    if (!quote.SectionList.IsNullOrEmpty())
                    {
                        foreach (var section in quote.SectionList)
                        {
                            section.LocalQuoteId = quoteId;
                            section.QuoteId = quote.QuoteId;

                            // Sections saved through a quote have both invoice links cleared on
                            // every save.
                            section.LocalInvoiceId = null;
                            section.InvoiceId = null;
                        }

                        sectionSaveDictionary.Add(quoteId, quote.SectionList);
                    }
                    else
                    {
                        sectionSaveDictionary.Add(quoteId, new List<QuoteSection>());
                    }

                    if (!quote.RequestedChangeList.IsNullOrEmpty())
                    {
                        foreach (var requestedChange in quote.RequestedChangeList)
                        {
                            requestedChange.LocalQuoteId = quoteId;
                            requestedChange.QuoteId = quote.QuoteId;
                        }

                        quoteRequestedChangeSaveDictionary.Add(quoteId, quote.RequestedChangeList);
                    }
                    else
                    {
                        quoteRequestedChangeSaveDictionary.Add(quoteId, new List<QuoteRequestedChange>());
                    }

                    if (!quote.AttachmentList.IsNullOrEmpty())
                    {
                        foreach (var attachment in quote.AttachmentList)
                        {
                            attachment.LocalQuoteId = quoteId;
                            attachment.QuoteId = quote.QuoteId;
                        }

                        quoteAttachmentSaveDictionary.Add(quoteId, quote.AttachmentList);
                    }
                    else
                    {
                        quoteAttachmentSaveDictionary.Add(quoteId, new List<QuoteAttachment>());
                    }

                    if (!quote.EmailList.IsNullOrEmpty())
                    {
                        foreach (var email in quote.EmailList)
                        {
                            email.LocalQuoteId = quoteId;
                            email.QuoteId = quote.QuoteId;
                        }

                        quoteEmailSaveDictionary.Add(quoteId, quote.EmailList);
                    }
                    else
                    {
                        quoteEmailSaveDictionary.Add(quoteId, new List<QuoteEmail>());
                    }

                    // Job ids stay plain ints here; QuoteJob link rows are built during
                    // reconciliation below.
                    quoteJobSaveDictionary.Add(quoteId, quote.JobList.IsNullOrEmpty() ? new List<int>() : quote.JobList);
                }
            }

            // Stored sections are grouped by local quote Id. Incoming sections with Id 0 first
            // adopt the Id of a stored counterpart, then sets of Ids decide what to delete, insert
            // and update.
            if (!sectionSaveDictionary.IsNullOrEmpty())
            {
                var sectionSafeDictionary = _quoteSectionDataAccess.GetBase(_ => _.LocalQuoteId != null).ToSafeDictionaryOfLists(a => a.LocalQuoteId.Value);
                var deleteList = new List<QuoteSection>();
                var insertList = new List<QuoteSection>();
                var updateList = new List<QuoteSection>();
                foreach (var mapping in sectionSaveDictionary)
                {
                    var quoteId = mapping.Key;
                    var sectionList = mapping.Value;
                    if (sectionSafeDictionary.TryGetValue(quoteId, out var existingSectionList))
                    {
                        foreach (var value in sectionList)
                        {
                            // Example: stored sections for a quote are Id 10 (SectionId 100) and
                            // Id 11 (SectionId 101). Incoming sections are Id 0 with SectionId
                            // 100, and Id 0 with SectionId 200. The first takes Id 10 and the
                            // second stays 0. Row 11 is then deleted, section 10 is updated and
                            // the SectionId 200 section is inserted.
                            if (value.Id == 0 && !value.IsPlaceHolder)
                            {
                                if (value.SectionId.HasValue)
                                {
                                    var existingSection = existingSectionList.FirstOrDefault(a => a.SectionId == value.SectionId);
                                    if (existingSection == null)
                                    {
                                        continue;
                                    }
                                    value.Id = existingSection.Id;
                                    continue;
                                }
                            }
                            // Placeholder sections have no SectionId to match on, so one is paired
                            // with a stored placeholder of the same Order. For example, an
                            // incoming placeholder at Order 3 takes the Id of the stored
                            // placeholder at Order 3.
                            if (value.Id == 0 && value.IsPlaceHolder)
                            {
                                var existingSection = existingSectionList.FirstOrDefault(a => a.IsPlaceHolder && a.Order == value.Order);
                                if (existingSection != null)
                                {
                                    value.Id = existingSection.Id;
                                }
                            }
                        }
                        // Stored sections whose Id is absent from the incoming list are deleted.
                        // Unmatched incoming sections contribute Id 0 to this set, which matches
                        // no stored row keyed above 0.
                        var sectionSet = sectionList.Select(a => a.Id).ToHashSet();
                        foreach (var section in existingSectionList)
                        {
                            if (!sectionSet.Contains(section.Id))
                            {
                                deleteList.Add(section);
                            }
                        }
                        // Matched sections are always updated, with no AreDifferent check, unlike
                        // requested changes and emails.
                        var existingSectionSafeDictionary = existingSectionList.Select(a => a.Id).ToHashSet();
                        foreach (var section in sectionList)
                        {
                            if (!existingSectionSafeDictionary.Contains(section.Id))
                            {
                                insertList.Add(section);
                            }
                            else
                            {
                                updateList.Add(section);
                            }
                        }
                    }
                    else
                    {
                        // With no stored sections for this quote, every incoming section is new.
                        foreach (var quoteSection in sectionList)
                        {
                            insertList.Add(quoteSection);
                        }
                    }
                }
                // For every child type, deletes run first, then inserts, then updates.
                if (!deleteList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.DeleteAll(deleteList);
                }
                if (!insertList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.InsertAll(insertList);
                }
                if (!updateList.IsNullOrEmpty())
                {
                    _quoteSectionDataAccess.UpdateAll(updateList);
                }
            }
            if (!quoteRequestedChangeSaveDictionary.IsNullOrEmpty())
            {
                var quoteRequestedChangeSafeDictionary = _quoteRequestedChangeDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalQuoteId);
                var insertList = new List<QuoteRequestedChange>();
                var updateList = new List<QuoteRequestedChange>();
                var deleteList = new List<QuoteRequestedChange>();
                foreach (var mapping in quoteRequestedChangeSaveDictionary)
                {
                    var quoteId = mapping.Key;
                    var quoteRequestedChangeList = mapping.Value;
                    // Same scheme as sections. An incoming item with Id 0 adopts the Id of the
                    // stored item with the same QuoteRequestedChangeId. A matched item is written
                    // only when AreDifferent reports a change.
                    if (quoteRequestedChangeSafeDictionary.TryGetValue(quoteId, out var existingquoteRequestedChangeList))
                    {
                        foreach (var value in quoteRequestedChangeList)
                        {
                            if (value.Id == 0)
                            {
                                if (value.QuoteRequestedChangeId.HasValue)
                                {
                                    var existingQuoteRequestedChange = existingquoteRequestedChangeList.FirstOrDefault(a => a.QuoteRequestedChangeId == value.QuoteRequestedChangeId);
                                    if (existingQuoteRequestedChange != null)
                                    {
                                        value.Id = existingQuoteRequestedChange.Id;
                                    }
                                }
                            }
                        }
                        var quoteRequestedChangeSet = quoteRequestedChangeList.Select(a => a.Id).ToHashSet();
                        foreach (var quoteRequestedChange in existingquoteRequestedChangeList)
                        {
                            if (!quoteRequestedChangeSet.Contains(quoteRequestedChange.Id))
                            {
                                deleteList.Add(quoteRequestedChange);
                            }
                        }
                        var existingQuoteRequestedChangeSafeDictionary = existingquoteRequestedChangeList.ToDictionary(a => a.Id);
                        foreach (var quoteRequestedChange in quoteRequestedChangeList)
                        {
                            // Items still at Id 0 after matching are not keys of the stored
                            // dictionary and so are inserted.
                            if (!existingQuoteRequestedChangeSafeDictionary.TryGetValue(quoteRequestedChange.Id, out var existingQuoteRequestedChange))
                            {
                                insertList.Add(quoteRequestedChange);
                            }
                            else if (quoteRequestedChange.AreDifferent(existingQuoteRequestedChange))
                            {
                                updateList.Add(quoteRequestedChange);
                            }
                        }
                    }
                    else
                    {
                        foreach (var quoteRequestedChange in quoteRequestedChangeList)
                        {
                            insertList.Add(quoteRequestedChange);
                        }
                    }
                }
                if (!deleteList.IsNullOrEmpty())
                {
                    _quoteRequestedChangeDataAccess.DeleteAll(deleteList);
                }
                if (!insertList.IsNullOrEmpty())
                {
                    _quoteRequestedChangeDataAccess.InsertAll(insertList);
                }
                if (!updateList.IsNullOrEmpty())
                {
                    _quoteRequestedChangeDataAccess.UpdateAll(updateList);
                }
            }
            if (!quoteAttachmentSaveDictionary.IsNullOrEmpty())
            {
                // Attachments are matched on AttachmentId, not Id. Example: stored AttachmentId 5
                // (Id 20) and AttachmentId 6 (Id 21); incoming AttachmentId 5 with Id 0, and
                // AttachmentId 9. Row 21 is deleted, AttachmentId 5 takes Id 20 and is updated,
                // and AttachmentId 9 is inserted.
                var quoteAttachmentSafeDictionary = _quoteAttachmentDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalQuoteId);
                var insertList = new List<QuoteAttachment>();
                var updateList = new List<QuoteAttachment>();
                var deleteList = new List<QuoteAttachment>();
                foreach (var mapping in quoteAttachmentSaveDictionary)
                {
                    var quoteId = mapping.Key;
                    var quoteAttachmentList = mapping.Value;
                    if (quoteAttachmentSafeDictionary.TryGetValue(quoteId, out var existingquoteAttachmentList))
                    {
                        var quoteAttachmentSet = quoteAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                        foreach (var quoteAttachment in existingquoteAttachmentList)
                        {
                            if (!quoteAttachmentSet.Contains(quoteAttachment.AttachmentId))
                            {
                                deleteList.Add(quoteAttachment);
                            }
                        }
                        var existingQuoteAttachmentSet = existingquoteAttachmentList.Select(a => a.AttachmentId).ToHashSet();
                        foreach (var quoteAttachment in quoteAttachmentList)
                        {
                            if (!existingQuoteAttachmentSet.Contains(quoteAttachment.AttachmentId))
                            {
                                insertList.Add(quoteAttachment);
                            }
                            else
                            {
                                if (quoteAttachment.Id == 0)
                                {
                                    // First always finds a row here, because this branch is
                                    // reached only when existingQuoteAttachmentSet holds this
                                    // AttachmentId.
                                    quoteAttachment.Id = existingquoteAttachmentList.First(a => a.AttachmentId == quoteAttachment.AttachmentId).Id;
                                }
                                // Matched attachments are always updated, with no change check.
                                updateList.Add(quoteAttachment);
                            }
                        }
                    }
                    else
                    {
                        foreach (var quoteAttachment in quoteAttachmentList)
                        {
                            insertList.Add(quoteAttachment);
                        }
                    }
                }
                if (!deleteList.IsNullOrEmpty())
                {
                    _quoteAttachmentDataAccess.DeleteAll(deleteList);
                }
                if (!insertList.IsNullOrEmpty())
                {
                    _quoteAttachmentDataAccess.InsertAll(insertList);
                }
                if (!updateList.IsNullOrEmpty())
                {
                    _quoteAttachmentDataAccess.UpdateAll(updateList);
                }
            }
            if (!quoteEmailSaveDictionary.IsNullOrEmpty())
            {
                var quoteEmailSafeDictionary = _quoteEmailDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalQuoteId);
                var insertList = new List<QuoteEmail>();
                var updateList = new List<QuoteEmail>();
                var deleteList = new List<QuoteEmail>();
                foreach (var mapping in quoteEmailSaveDictionary)
                {
                    var quoteId = mapping.Key;
                    var quoteEmailList = mapping.Value;
                    if (quoteEmailSafeDictionary.TryGetValue(quoteId, out var existingquoteEmailList))
                    {
                        // An incoming email with Id 0 adopts the Id of the stored row with an
                        // equal Email string. C# string == compares ordinally, so case differences
                        // count as different addresses.
                        foreach (var value in quoteEmailList)
                        {
                            if (value.Id == 0 && value.Email != null)
                            {
                                var existingEmail = existingquoteEmailList.FirstOrDefault(a => a.Email == value.Email);
                                if (existingEmail != null)
                                {
                                    value.Id = existingEmail.Id;
                                }
                            }
                        }
                        var quoteEmailSet = quoteEmailList.Select(a => a.Id).ToHashSet();
                        foreach (var quoteEmail in existingquoteEmailList)
                        {
                            if (!quoteEmailSet.Contains(quoteEmail.Id))
                            {
                                deleteList.Add(quoteEmail);
                            }
                        }
                        var existingQuoteEmailSafeDictionary = existingquoteEmailList.ToDictionary(a => a.Id);
                        foreach (var quoteEmail in quoteEmailList)
                        {
                            if (!existingQuoteEmailSafeDictionary.TryGetValue(quoteEmail.Id, out var existingQuoteEmail))
                            {
                                insertList.Add(quoteEmail);
                            }
                            else if (quoteEmail.AreDifferent(existingQuoteEmail))
                            {
                                updateList.Add(quoteEmail);
                            }
                        }
                    }
                    else
                    {
                        foreach (var quoteEmail in quoteEmailList)
                        {
                            insertList.Add(quoteEmail);
                        }
                    }
                }
                if (!deleteList.IsNullOrEmpty())
                {
                    _quoteEmailDataAccess.DeleteAll(deleteList);
                }
                if (!insertList.IsNullOrEmpty())
                {
                    _quoteEmailDataAccess.InsertAll(insertList);
                }
                if (!updateList.IsNullOrEmpty())
                {
                    _quoteEmailDataAccess.UpdateAll(updateList);
                }
            }
            if (!quoteJobSaveDictionary.IsNullOrEmpty())
            {
                // Stored link rows are grouped by QuoteId, which holds the local quote Id, and
                // compared by JobId. There is no update step. Example: stored jobs {3, 4} and
                // incoming {4, 8}: the link for 3 is deleted, 8 is inserted and 4 is left alone.
                var quoteJobSafeDictionary = _quoteJobDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.QuoteId);
                var insertList = new List<QuoteJob>();
                var deleteList = new List<QuoteJob>();
                foreach (var mapping in quoteJobSaveDictionary)
                {
                    var quoteId = mapping.Key;
                    var quoteJobList = mapping.Value;
                    if (quoteJobSafeDictionary.TryGetValue(quoteId, out var existingQuoteJobList))
                    {
                        var quoteJobSet = quoteJobList.ToHashSet();
                        foreach (var quoteJob in existingQuoteJobList)
                        {
                            if (!quoteJobSet.Contains(quoteJob.JobId))
                            {
                                deleteList.Add(quoteJob);
                            }
                        }
                        var existingQuoteJobSet = existingQuoteJobList.Select(a => a.JobId).ToHashSet();
                        foreach (var quoteJob in quoteJobList)
                        {
                            if (!existingQuoteJobSet.Contains(quoteJob))
                            {
                                // New link rows are created already marked IsSynced true and
                                // IsDeleted false.
                                insertList.Add(new QuoteJob{ JobId = quoteJob, QuoteId = quoteId, IsSynced = true, IsDeleted = false });
                            }
                        }
                    }
                    else
                    {
                        foreach (var quoteJob in quoteJobList)
                        {
                            insertList.Add(new QuoteJob{ JobId = quoteJob, QuoteId = quoteId, IsSynced = true, IsDeleted = false });
                        }
                    }
                }
                if (!deleteList.IsNullOrEmpty())
                {
                    _quoteJobDataAccess.DeleteAll(deleteList);
                }
                if (!insertList.IsNullOrEmpty())
                {
                    _quoteJobDataAccess.InsertAll(insertList);
                }
            }
            return effectedRows;
        }

        /// <summary>
        /// Resolves unsaved quotes to their local Ids as SaveAllChildData does, deletes requested
        /// changes, attachments, emails, job links and sections for those Ids, and only then
        /// deletes the quote rows. The result counts quote rows only.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<Quote> quoteList)
        {
            var effectedRows = 0;

            if (!quoteList.IsNullOrEmpty())
            {
                // Unlike the save path, this map has no Id > 0 filter; any stored quote with a
                // QuoteId is included.
                var quoteIdDictionary = GetBase(_ => _.QuoteId != null).ToNullSafeDictionary(a => a.QuoteId.Value, a => a.Id);
                foreach (var quote in quoteList)
                {
                    if (quote.Id == 0)
                    {
                        if (quote.QuoteId.HasValue)
                        {
                            if (quoteIdDictionary.TryGetValue(quote.QuoteId.Value, out var localQuoteId))
                            {
                                quote.Id = localQuoteId;
                            }
                        }
                    }
                }
                // Quotes that could not be resolved still contribute Id 0 to this set.
                var quoteIdHashSet = quoteList.Select(a => a.Id).ToHashSet();
                if (!quoteIdHashSet.IsNullOrEmpty())
                {
                    // Uses the same threshold as reads, taken here from the requested-change
                    // accessor. Sections below ignore it and are always filtered in memory.
                    var useInClause = quoteIdHashSet.Count < _quoteRequestedChangeDataAccess.InClauseLimit();
                    var quoteRequestedChangeList = useInClause ? _quoteRequestedChangeDataAccess.GetBase(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToNullSafeList() : _quoteRequestedChangeDataAccess.GetBase().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToList();
                    if (!quoteRequestedChangeList.IsNullOrEmpty())
                    {
                        _quoteRequestedChangeDataAccess.DeleteAll(quoteRequestedChangeList);
                    }
                    var quoteAttachmentList = useInClause ? _quoteAttachmentDataAccess.GetBase(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToNullSafeList() : _quoteAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToList();
                    if (!quoteAttachmentList.IsNullOrEmpty())
                    {
                        _quoteAttachmentDataAccess.DeleteAll(quoteAttachmentList);
                    }
                    var quoteEmailList = useInClause ? _quoteEmailDataAccess.GetBase(_ => quoteIdHashSet.Contains(_.LocalQuoteId)).ToNullSafeList() : _quoteEmailDataAccess.GetBase().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId)).ToList();
                    if (!quoteEmailList.IsNullOrEmpty())
                    {
                        _quoteEmailDataAccess.DeleteAll(quoteEmailList);
                    }
                    var quoteJobList = useInClause ? _quoteJobDataAccess.GetBase(_ => quoteIdHashSet.Contains(_.QuoteId)).ToNullSafeList() : _quoteJobDataAccess.GetBase().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.QuoteId)).ToList();
                    if (!quoteJobList.IsNullOrEmpty())
                    {
                        _quoteJobDataAccess.DeleteAll(quoteJobList);
                    }
                    var quoteSectionList = _quoteSectionDataAccess.GetBase(_ => _.LocalQuoteId != null).EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.LocalQuoteId.Value)).ToList();
                    if (!quoteSectionList.IsNullOrEmpty())
                    {
                        _quoteSectionDataAccess.DeleteAll(quoteSectionList);
                    }
                    // Quote rows are read back from storage by Id, so only rows that exist are
                    // passed to base.DeleteAll. Calling the base bypasses this class's DeleteAll,
                    // which would re-enter this method.
                    var quoteDeleteList = useInClause ? GetBase(_ => quoteIdHashSet.Contains(_.Id)).ToNullSafeList() : GetBase().EmptyIfNull().Where(a => quoteIdHashSet.Contains(a.Id)).ToList();
                    if (!quoteDeleteList.IsNullOrEmpty())
                    {
                        effectedRows = effectedRows + base.DeleteAll(quoteDeleteList);
                    }
                }
            }

            return effectedRows;
        }
    }
}
