using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Section store that keeps line items with their sections. Reads attach ordered line items,
    /// saves upsert sections and resync their line items, and deletes remove line items first.
    /// </summary>
    public class QuoteSectionDataAccess : SharedSQLiteDataAccess<QuoteSection>
    {
        private readonly IDataAccess<QuoteLineItem> _quoteLineItemDataAccess;

        public QuoteSectionDataAccess(IVelraNiaDatabase db, IDataAccess<QuoteLineItem> quoteLineItemDataAccess) : base(db)
        {
            _quoteLineItemDataAccess = quoteLineItemDataAccess;
        }

        #region Public Methods

        public override IEnumerable<QuoteSection> Get()
        {
            return GetAllChildData(base.Get().ToList());
        }

        public override IEnumerable<QuoteSection> Get(Expression<Func<QuoteSection, bool>> predicate)
        {
            return GetAllChildData(base.Get(predicate).ToList());
        }

        public override QuoteSection Find(Expression<Func<QuoteSection, bool>> predicate)
        {
            var quoteSection = base.Find(predicate);
            // Returns null when nothing matches. Otherwise loads line items for that single
            // section.
            return quoteSection == null ? null : GetAllChildData(new List<QuoteSection> { quoteSection }).First();
        }

        public override int Insert(QuoteSection quoteSection)
        {
            // Insert and Update both go through SaveAllChildData, which chooses insert or update
            // by whether the Id is already stored. Either call upserts. The result counts only
            // section rows.
            return quoteSection == null ? 0 : SaveAllChildData(new List<QuoteSection> { quoteSection });
        }

        public override int InsertAll(IEnumerable<QuoteSection> quoteSectionList)
        {
            // Null or empty input writes nothing and returns 0.
            return quoteSectionList.IsNullOrEmpty() ? 0 : SaveAllChildData(quoteSectionList.ToList());
        }

        public override int Update(QuoteSection quoteSection)
        {
            return quoteSection == null ? 0 : SaveAllChildData(new List<QuoteSection> { quoteSection });
        }

        public override int UpdateAll(IEnumerable<QuoteSection> quoteSectionList)
        {
            return quoteSectionList.IsNullOrEmpty() ? 0 : SaveAllChildData(quoteSectionList.ToList());
        }

        public override int Delete(QuoteSection quoteSection)
        {
            return quoteSection == null ? 0 : DeleteAllChildData(new List<QuoteSection> { quoteSection });
        }

        public override int DeleteAll(IEnumerable<QuoteSection> quoteSectionList)
        {
            return quoteSectionList.IsNullOrEmpty() ? 0 : DeleteAllChildData(quoteSectionList.ToList());
        }

        #endregion Public Methods

        #region Private Methods

        private List<QuoteLineItem> GetLineItems(IEnumerable<int> sectionIdList)
        {
            // Ids are cast to int? to match the nullable LocalSectionId. The hash set also drops
            // duplicate ids.
            var sectionIdHashSet = sectionIdList.Select(a => (int?)a).ToHashSet();

            // Below InClauseLimit() the filter goes into the query. At or above it, because the
            // comparison is strict, every line item is read and filtered in memory instead.
            return sectionIdHashSet.Count < _quoteLineItemDataAccess.InClauseLimit()
                ? _quoteLineItemDataAccess.Get(_ => sectionIdHashSet.Contains(_.LocalSectionId)).ToNullSafeList()
                : _quoteLineItemDataAccess.Get().EmptyIfNull().Where(a => sectionIdHashSet.Contains(a.LocalSectionId)).ToList();
        }

        private IEnumerable<QuoteSection> GetAllChildData(List<QuoteSection> quoteSectionList)
        {
            // LocalSectionId.Value is safe here because the lookup matched only non-null ids.
            var lineItemTable = GetLineItems(quoteSectionList.Select(a => a.Id)).ToSafeDictionaryOfLists(a => a.LocalSectionId.Value);

            foreach (var quoteSection in quoteSectionList)
            {
                // Sections with no line items get an empty list, never null. Line items are sorted
                // by Order.
                quoteSection.LineItemList = lineItemTable.TryGetValue(quoteSection.Id, out var lineItemList)
                    ? lineItemList.OrderBy(a => a.Order).ToList()
                    : new List<QuoteLineItem>();
            }

            return quoteSectionList;
        }

        private int SaveAllChildData(List<QuoteSection> quoteSectionList)
        {
            var rows = 0;
            // Every stored section id is read so that each incoming section can be split into
            // insert or update.
            var existingIdHashSet = base.GetBase().Select(a => a.Id).ToHashSet();

            var insertList = quoteSectionList.Where(a => !existingIdHashSet.Contains(a.Id)).ToList();
            var updateList = quoteSectionList.Where(a => existingIdHashSet.Contains(a.Id)).ToList();

            if (!insertList.IsNullOrEmpty()) rows += base.InsertAll(insertList);
            if (!updateList.IsNullOrEmpty()) rows += base.UpdateAll(updateList);

            // Resave the line items of each section
            var oldLineItemList = GetLineItems(quoteSectionList.Select(a => a.Id));
            var lineItemList = new List<QuoteLineItem>();

            foreach (var quoteSection in quoteSectionList)
            {
                foreach (var lineItem in quoteSection.LineItemList.EmptyIfNull())
                {
                    // Line items take their parent section's local and remote keys, overwriting
                    // their own. A line item moved between sections follows its new parent.
                    lineItem.LocalSectionId = quoteSection.Id;
                    lineItem.SectionId = quoteSection.SectionId;
                    lineItem.LocalQuoteId = quoteSection.LocalQuoteId;
                    lineItem.QuoteId = quoteSection.QuoteId;
                    lineItem.LocalInvoiceId = quoteSection.LocalInvoiceId;
                    lineItem.InvoiceId = quoteSection.InvoiceId;
                    lineItemList.Add(lineItem);
                }
            }

            var lineItemIdHashSet = lineItemList.Select(a => a.Id).ToHashSet();
            // Stored line items of these sections that no longer appear in any section's list are
            // deleted. Removing an item from LineItemList and saving therefore removes it from
            // storage.
            var deletedLineItemList = oldLineItemList.Where(a => !lineItemIdHashSet.Contains(a.Id)).ToList();

            if (!deletedLineItemList.IsNullOrEmpty()) _quoteLineItemDataAccess.DeleteAll(deletedLineItemList);
            // Deletions run before the remaining line items are written back.
            if (!lineItemList.IsNullOrEmpty()) _quoteLineItemDataAccess.InsertAll(lineItemList);

            return rows;
        }

        private int DeleteAllChildData(List<QuoteSection> quoteSectionList)
        {
            // Line items go first so none are left pointing at a deleted section id.
            var lineItemList = GetLineItems(quoteSectionList.Select(a => a.Id));
            if (!lineItemList.IsNullOrEmpty()) _quoteLineItemDataAccess.DeleteAll(lineItemList);

            return base.DeleteAll(quoteSectionList);
        }

        #endregion Private Methods
    }
}
