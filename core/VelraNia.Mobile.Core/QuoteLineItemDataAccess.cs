/*
 * Stores quote line items in the shared SQLite layer together with two kinds of child rows: tax
 * rows, and links from a line item to clock event ids. Both kinds point to their parent through
 * LocalLineItemId. Reads go through the base class first and then attach the children, either one
 * item at a time or through one batch lookup per child type. Inserts and updates both run through
 * SaveAllChildData, which saves the parents and then brings each parent's stored children in line
 * with the lists on the item. Deletes remove the child rows first and the parent rows last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core {
    /// <summary>
    /// Wraps the base data access so that callers read and write a line item together with its
    /// TaxList and ClockEventList as one unit.
    /// </summary>
    public class QuoteLineItemDataAccess : SharedSQLiteDataAccess<QuoteLineItem> {

        /// <summary>
        /// Tax rows. Its InClauseLimit also decides the query strategy for clock events and parents
        /// in the batch read and delete methods.
        /// </summary>
        private readonly IDataAccess<QuoteLineItemTax> _quoteLineItemTaxDataAccess;
        private readonly IDataAccess<QuoteLineItemClockEvent> _quoteLineItemClockEventDataAccess;

        public QuoteLineItemDataAccess(
            IVelraNiaDatabase db,
            IDataAccess<QuoteLineItemTax> quoteLineItemTaxDataAccess,
            IDataAccess<QuoteLineItemClockEvent> quoteLineItemClockEventDataAccess
        ) : base(db)
        {
            _quoteLineItemTaxDataAccess = quoteLineItemTaxDataAccess;
            _quoteLineItemClockEventDataAccess = quoteLineItemClockEventDataAccess;
        }

        /// <summary>
        /// The result is built with yield return, so the child lookups run only when the caller
        /// enumerates it.
        /// </summary>
        public override IEnumerable<QuoteLineItem> Get() {
            var data = base.Get();
            return GetAllChildData(data);
        }

        public override IEnumerable<QuoteLineItem> Get(Expression<Func<QuoteLineItem, bool>> predicate) {
            var data = base.Get(predicate);
            return GetAllChildData(data);
        }

        /// <summary>
        /// A null result from the base lookup is returned as null with no child queries.
        /// </summary>
        public override QuoteLineItem Find(Expression<Func<QuoteLineItem, bool>> predicate) {
            var data = base.Find(predicate);
            return GetChildData(data);
        }

        /// <summary>
        /// A new item and an item already stored both go through the same save path, so Insert can
        /// end up updating an existing row.
        /// </summary>
        public override int Insert(QuoteLineItem quoteLineItem) {
            if(quoteLineItem == null) {
                return 0;
            }

            var data = new List<QuoteLineItem> {quoteLineItem};
            return SaveAllChildData(data);
        }

        public override int InsertAll(IEnumerable<QuoteLineItem> quoteLineItemIEnumerable) {
            if (quoteLineItemIEnumerable.IsNullOrEmpty()) {
                return 0;
            }

            var data = quoteLineItemIEnumerable.ToList();
            return SaveAllChildData(data);
        }

        /// <summary>
        /// An item whose Id is not found in storage is inserted by the save path rather than
        /// ignored.
        /// </summary>
        public override int Update(QuoteLineItem quoteLineItem) {
            if (quoteLineItem == null) {
                return 0;
            }

            var data = new List<QuoteLineItem> { quoteLineItem };
            return UpdateAll(data);
        }

        public override int UpdateAll(IEnumerable<QuoteLineItem> quoteLineItemIEnumerable) {
            if (quoteLineItemIEnumerable.IsNullOrEmpty()) {
                return 0;
            }

            var data = quoteLineItemIEnumerable.ToList();
            return SaveAllChildData(data);
        }

        public override int Delete(QuoteLineItem quoteLineItem) {
            if (quoteLineItem == null) {
                return 0;
            }

            var data = new List<QuoteLineItem> { quoteLineItem };
            return DeleteAll(data);
        }

        /// <summary>
        /// The returned count covers only parent rows. Child rows removed along the way are not
        /// added to it.
        /// </summary>
        public override int DeleteAll(IEnumerable<QuoteLineItem> quoteLineItemIEnumerable) {
            if (quoteLineItemIEnumerable.IsNullOrEmpty()) {
                return 0;
            }

            var data = quoteLineItemIEnumerable.ToList();
            return DeleteAllChildData(data);
        }

        /// <summary>
        /// Runs two queries for each item, so the batch version below is used for lists.
        /// </summary>
        private QuoteLineItem GetChildData(QuoteLineItem quoteLineItem) {
            if (quoteLineItem != null) {
                // ClockEventList holds only the ClockEventId values, not the link rows themselves.
                quoteLineItem.TaxList = _quoteLineItemTaxDataAccess.Get(_ => _.LocalLineItemId == quoteLineItem.Id).ToNullSafeList();
                quoteLineItem.ClockEventList = _quoteLineItemClockEventDataAccess.Get(_ => _.LocalLineItemId == quoteLineItem.Id).EmptyIfNull().Select(a => a.ClockEventId).ToList();
            }

            return quoteLineItem;
        }

        /// <summary>
        /// The input is enumerated twice: once to collect the ids, and once to attach the children.
        /// </summary>
        private IEnumerable<QuoteLineItem> GetAllChildData(IEnumerable<QuoteLineItem>  quoteLineItemList) {
            var quoteLineIdHashSet = quoteLineItemList.Select(a => a.Id).ToHashSet();

            // If the id count is below the limit, the ids go into the query predicate. Otherwise
            // the whole child table is loaded and filtered in memory. For example, with a limit of
            // 500, 3 ids are queried directly, while 600 ids trigger a full scan.
            var useInClause = quoteLineIdHashSet.Count < _quoteLineItemTaxDataAccess.InClauseLimit();
            var quoteLineItemTaxTable = useInClause ?
                _quoteLineItemTaxDataAccess.Get(_ => quoteLineIdHashSet.Contains(_.LocalLineItemId)).ToSafeDictionaryOfLists(a => a.LocalLineItemId) :
                _quoteLineItemTaxDataAccess.Get().EmptyIfNull().Where(a => quoteLineIdHashSet.Contains(a.LocalLineItemId)).ToSafeDictionaryOfLists(a => a.LocalLineItemId);

            var quoteLineItemClockEventTable = useInClause ?
                _quoteLineItemClockEventDataAccess.Get(_ => quoteLineIdHashSet.Contains(_.LocalLineItemId)).ToSafeDictionaryOfLists(a => a.LocalLineItemId) :
                _quoteLineItemClockEventDataAccess.Get().EmptyIfNull().Where(a => quoteLineIdHashSet.Contains(a.LocalLineItemId)).ToSafeDictionaryOfLists(a => a.LocalLineItemId);

            foreach (var quoteLineItem in quoteLineItemList) {
                // An item with no stored taxes gets an empty list, never null, and the same holds
                // for clock events.
                quoteLineItem.TaxList = quoteLineItemTaxTable.TryGetValue(quoteLineItem.Id, out var taxList) ?
                    taxList:
                    new List<QuoteLineItemTax>();

                quoteLineItem.ClockEventList = quoteLineItemClockEventTable.TryGetValue(quoteLineItem.Id, out var clockEventList) ?
                    clockEventList.Select(a => a.ClockEventId).ToList() :
                    new List<int>();

                yield return quoteLineItem;
            }
        }

        /// <summary>
        /// Returns only the number of parent rows inserted or updated. Parents that are identical
        /// to their stored row add nothing to the count, but their children are still reconciled.
        /// </summary>
        private int SaveAllChildData(IEnumerable<QuoteLineItem>  quoteLineItemList) {
            var rowUpdate = 0;
            var quoteLineItemTaxTable = new Dictionary<int, List<QuoteLineItemTax>>();
            var quoteLineItemClockEventTable = new Dictionary<int, List<int>>();

            if (!quoteLineItemList.IsNullOrEmpty()) {
                // Reads every stored parent row through GetBase, so no child data is loaded for
                // this comparison.
                var existingQuoteLineItemTable = base.GetBase().ToNullSafeDictionary(a => a.Id);
                // Indexes stored rows that have a LineItemId and a positive Id by that LineItemId,
                // mapping each one to its local Id.
                var existingQuoteLineItemTableByLineItem = existingQuoteLineItemTable.Where(a => a.Value.LineItemId.HasValue && a.Value.Id > 0).ToSafeDictionaryFirstOrDefault(a => a.Value.LineItemId, a => a.Key);

                var insertData = new List<QuoteLineItem>();
                var updateData = new List<QuoteLineItem>();
                foreach (var quoteLineItem in quoteLineItemList) {
                    var quoteLineItemId = quoteLineItem.Id;

                    // Handle case where sync failed yet it found a local record to update
                    if (quoteLineItemId == 0 && quoteLineItem.LineItemId.HasValue && existingQuoteLineItemTableByLineItem.TryGetValue(quoteLineItem.LineItemId.Value, out var existingLineItemId)) {
                        // For example, an incoming item with Id 0 and LineItemId 42, where stored
                        // row 7 has LineItemId 42, becomes Id 7. It is then updated instead of
                        // inserted a second time. This changes the caller's object.
                        quoteLineItemId = existingLineItemId;
                        quoteLineItem.Id = quoteLineItemId;
                    }

                    // A missing Id means insert. A stored row counts as an update only when
                    // AreDifferent reports a change.
                    if (!existingQuoteLineItemTable.TryGetValue(quoteLineItemId, out var existingQuoteLineItem)) {
                        insertData.Add(quoteLineItem);
                    } else if (quoteLineItem.AreDifferent(existingQuoteLineItem)) {
                        updateData.Add(quoteLineItem);
                    }
                }

                if (!insertData.IsNullOrEmpty()) {
                    rowUpdate += base.InsertAll(insertData);
                }

                if (!updateData.IsNullOrEmpty()) {
                    rowUpdate += base.UpdateAll(updateData);
                }

                // Resave all child data
                foreach (var quoteLineItem in quoteLineItemList) {
                    // The Id is read again after the parents have been saved, so the children are
                    // keyed by whatever Id the item holds now.
                    var quoteLineItemId = quoteLineItem.Id;

                    if (!quoteLineItem.TaxList.IsNullOrEmpty()) {
                        foreach (var taxItem in quoteLineItem.TaxList) {
                            // Every tax row is stamped with both the parent's local Id and its
                            // LineItemId before it is compared.
                            taxItem.LocalLineItemId = quoteLineItemId;
                            taxItem.LineItemId = quoteLineItem.LineItemId;
                        }

                        // Dictionary.Add throws if two items in the same batch end up with the
                        // same Id.
                        quoteLineItemTaxTable.Add(quoteLineItemId, quoteLineItem.TaxList);
                    } else {
                        // An empty entry is still recorded so that this parent's stored tax rows
                        // are deleted in the reconciliation below.
                        quoteLineItemTaxTable.Add(quoteLineItemId, new List<QuoteLineItemTax>());
                    }

                    if (!quoteLineItem.ClockEventList.IsNullOrEmpty()) {
                        quoteLineItemClockEventTable.Add(quoteLineItemId, quoteLineItem.ClockEventList);
                    } else {
                        quoteLineItemClockEventTable.Add(quoteLineItemId, new List<int>());
                    }
                }
            }

            // QuoteLineItemTax
            if (!quoteLineItemTaxTable.IsNullOrEmpty()) {
                var quoteLineItemTaxDataAccess = _quoteLineItemTaxDataAccess;
                // Loads every stored tax row, grouped by parent.
                var existingQuoteLineItemTaxTable = quoteLineItemTaxDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalLineItemId);
                var insertData = new List<QuoteLineItemTax>();
                var deleteData = new List<QuoteLineItemTax>();
                var updateData = new List<QuoteLineItemTax>();
                foreach (var quoteLineItemTaxTableKeyValue in quoteLineItemTaxTable) {
                    var quoteLineItemId = quoteLineItemTaxTableKeyValue.Key;
                    var quoteLineItemTaxs = quoteLineItemTaxTableKeyValue.Value;
                    // A parent with no stored taxes has all of its incoming rows inserted, with no
                    // matching.
                    if (!existingQuoteLineItemTaxTable.TryGetValue(quoteLineItemId, out var existingQuoteLineItemTaxs)) {
                        foreach (var quoteLineItemTax in quoteLineItemTaxs) {
                            insertData.Add(quoteLineItemTax);
                        }

                        continue;
                    }

                    foreach (var quoteLineItemTax in quoteLineItemTaxs) {
                        // A tax row with Id 0 takes the Id of a stored row that has the same
                        // LineItemId, Description and Rate. It is then treated as that row instead
                        // of as a new one.
                        if (quoteLineItemTax.Id == 0 && quoteLineItemTax.LineItemId.HasValue) {
                            var foundItem = existingQuoteLineItemTaxs.FirstOrDefault(a => a.LineItemId == quoteLineItemTax.LineItemId && a.Description == quoteLineItemTax.Description && a.Rate == quoteLineItemTax.Rate);
                            if (foundItem != null) {
                                quoteLineItemTax.Id = foundItem.Id;
                            }
                        }
                    }

                    // Stored rows whose Id is absent from the incoming list are deleted. An
                    // incoming row left at Id 0 matches no positive stored Id.
                    var newIdHashSet = quoteLineItemTaxs.Select(a => a.Id).ToHashSet();
                    foreach (var existingQuoteLineItemTax in existingQuoteLineItemTaxs) {
                        if (!newIdHashSet.Contains(existingQuoteLineItemTax.Id)) {
                            deleteData.Add(existingQuoteLineItemTax);
                        }
                    }

                    var existingQuoteLineItemTaxTableById = existingQuoteLineItemTaxs.ToDictionary(a => a.Id);
                    foreach (var quoteLineItemTax in quoteLineItemTaxs) {
                        // Rows with no stored counterpart are inserted. Matched rows are updated
                        // only when AreDifferent reports a change.
                        if (!existingQuoteLineItemTaxTableById.TryGetValue(quoteLineItemTax.Id, out var existingQuoteLineItemTax)) {
                            insertData.Add(quoteLineItemTax);
                        } else if (quoteLineItemTax.AreDifferent(existingQuoteLineItemTax)) {
                            updateData.Add(quoteLineItemTax);
                        }
                    }
                }

                // Runs in this order: deletes, then inserts, then updates.
                if (!deleteData.IsNullOrEmpty()) {
                    quoteLineItemTaxDataAccess.DeleteAll(deleteData);
                }

                if (!insertData.IsNullOrEmpty()) {
                    quoteLineItemTaxDataAccess.InsertAll(insertData);
                }

                if (!updateData.IsNullOrEmpty()) {
                    quoteLineItemTaxDataAccess.UpdateAll(updateData);
                }
            }

            // QuoteLineItemClockEvent
            if (!quoteLineItemClockEventTable.IsNullOrEmpty()) {
                var quoteLineItemClockEventDataAccess = _quoteLineItemClockEventDataAccess;
                var existingQuoteLineItemClockEventTable = quoteLineItemClockEventDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.LocalLineItemId);
                var insertData = new List<QuoteLineItemClockEvent>();
                var deleteData = new List<QuoteLineItemClockEvent>();
                foreach (var quoteLineItemClockEventTableKeyValue in quoteLineItemClockEventTable) {
                    var quoteLineItemId = quoteLineItemClockEventTableKeyValue.Key;
                    var clockEventIdList = quoteLineItemClockEventTableKeyValue.Value;
                    // A clock-event link is identified only by its ClockEventId under a parent.
                    // Links are never updated, only added or removed. New links are created
                    // already marked as synced and not deleted.
                    if (!existingQuoteLineItemClockEventTable.TryGetValue(quoteLineItemId, out var existingQuoteLineItemClockEventList)) {
                        foreach (var clockEventId in clockEventIdList) {
                            insertData.Add(new QuoteLineItemClockEvent {
                                ClockEventId = clockEventId,
                                LocalLineItemId = quoteLineItemId,
                                IsSynced = true,
                                IsDeleted = false
                            });
                        }

                        continue;
                    }

                    // For example, if the stored links are {5, 6} and the incoming ids are {6, 7},
                    // link 5 is deleted, 7 is inserted and 6 is kept.
                    var clockEventHashSetId = clockEventIdList.ToHashSet();
                    foreach (var existingQuoteLineItemClockEvent in existingQuoteLineItemClockEventList) {
                        if (!clockEventHashSetId.Contains(existingQuoteLineItemClockEvent.ClockEventId)) {
                            deleteData.Add(existingQuoteLineItemClockEvent);
                        }
                    }

                    var existingQuoteLineItemClockEventHashId = existingQuoteLineItemClockEventList.Select(a => a.ClockEventId).ToHashSet();
                    foreach (var clockEventId in clockEventIdList) {
                        if (!existingQuoteLineItemClockEventHashId.Contains(clockEventId)) {
                            insertData.Add(new QuoteLineItemClockEvent {
                                ClockEventId = clockEventId,
                                LocalLineItemId = quoteLineItemId,
                                IsSynced = true,
                                IsDeleted = false
                            });
                        }
                    }
                }

                if (!deleteData.IsNullOrEmpty()) {
                    quoteLineItemClockEventDataAccess.DeleteAll(deleteData);
                }

                if (!insertData.IsNullOrEmpty()) {
                    quoteLineItemClockEventDataAccess.InsertAll(insertData);
                }
            }

            return rowUpdate;
        }

        /// <summary>
        /// Deletes tax rows, then clock-event links, then the parents, each chosen by local Id.
        /// Only the parent deletions are counted.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<QuoteLineItem>  quoteLineItemList) {
            var rowUpdate = 0;

            if (!quoteLineItemList.IsNullOrEmpty()) {
                var quoteLineItemIdHashSet = quoteLineItemList.Select(a => a.Id).ToHashSet();
                if (!quoteLineItemIdHashSet.IsNullOrEmpty()) {
                    // The same threshold as in GetAllChildData chooses between a predicate query
                    // and a full load filtered in memory, for all three tables.
                    var useInClause = quoteLineItemIdHashSet.Count < _quoteLineItemTaxDataAccess.InClauseLimit();

                    var deleteQuoteLineItemTaxs = useInClause ?
                        _quoteLineItemTaxDataAccess.GetBase(_ => quoteLineItemIdHashSet.Contains(_.LocalLineItemId)).ToNullSafeList() :
                        _quoteLineItemTaxDataAccess.GetBase().EmptyIfNull().Where(a => quoteLineItemIdHashSet.Contains(a.LocalLineItemId)).ToList();

                    if (!deleteQuoteLineItemTaxs.IsNullOrEmpty()) {
                        _quoteLineItemTaxDataAccess.DeleteAll(deleteQuoteLineItemTaxs);
                    }

                    var deleteQuoteLineItemClockEvents = useInClause ?
                        _quoteLineItemClockEventDataAccess.GetBase(_ => quoteLineItemIdHashSet.Contains(_.LocalLineItemId)).ToNullSafeList() :
                        _quoteLineItemClockEventDataAccess.GetBase().EmptyIfNull().Where(a => quoteLineItemIdHashSet.Contains(a.LocalLineItemId)).ToList();

                    if (!deleteQuoteLineItemClockEvents.IsNullOrEmpty()) {
                        _quoteLineItemClockEventDataAccess.DeleteAll(deleteQuoteLineItemClockEvents);
                    }

                    // Parents are re-read by Id, so only rows that exist in storage are passed to
                    // the base delete.
                    var deleteQuoteLineItems = useInClause ?
                        base.GetBase(_ => quoteLineItemIdHashSet.Contains(_.Id)).ToNullSafeList() :
                        base.GetBase().EmptyIfNull().Where(a => quoteLineItemIdHashSet.Contains(a.Id)).ToList();

                    if (!deleteQuoteLineItems.IsNullOrEmpty()) {
                        rowUpdate += base.DeleteAll(deleteQuoteLineItems);
                    }
                }
            }

            return rowUpdate;
        }
    }
}
