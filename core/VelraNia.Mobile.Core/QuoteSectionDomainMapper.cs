/*
 * Converts quote sections between the model and the domain entity, handing each line item to an
 * injected line-item mapper so that a section and its items map in one call. When building the
 * entity, the code stamps every mapped line item with the section's SectionId. It also turns a
 * null or empty item list into a new empty list, marks the entity as synced, and clears the local
 * quote and invoice ids. The model direction copies the same scalar fields back and maps items
 * without changing them.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core
{
    public class QuoteSectionDomainMapper : IDomainMapper<QuoteSection, QuoteSectionModel>
    {
        private readonly IDomainMapper<QuoteLineItem, QuoteLineItemModel> _quoteLineItemDomainMapper;

        public QuoteSectionDomainMapper(IDomainMapper<QuoteLineItem, QuoteLineItemModel> quoteLineItemDomainMapper)
        {
            _quoteLineItemDomainMapper = quoteLineItemDomainMapper;
        }

        public QuoteSection MapToEntity(QuoteSectionModel model)
        {
            // The item mapper's result has its SectionId overwritten with the parent's value, so
            // every item refers to this section whatever the item mapper set.
            var lineItemList = model.LineItemList.IsNullOrEmpty() ? new List<QuoteLineItem>() : model.LineItemList.Select(a =>
            {
                var item = _quoteLineItemDomainMapper.MapToEntity(a);
                item.SectionId = model.SectionId;
                return item;
            }).ToList();

            return new QuoteSection
            {
                Id = model.RemoteId ?? default(int),
                SectionId = model.SectionId,
                LocalQuoteId = null,
                QuoteId = model.QuoteId,
                LocalInvoiceId = null,
                InvoiceId = model.InvoiceId,
                Title = model.Title,
                Order = model.Order,
                IsPlaceHolder = model.IsPlaceHolder,
                IsSynced = true,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                LineItemList = lineItemList
            };
        }

        public QuoteSectionModel MapToModel(QuoteSection entity)
        {
            // Unlike MapToEntity, this direction leaves each item's SectionId as the item mapper
            // returns it.
            var lineItemList = entity.LineItemList.IsNullOrEmpty() ? new List<QuoteLineItemModel>() : entity.LineItemList.Select(a => { return _quoteLineItemDomainMapper.MapToModel(a); }).ToList();
            return new QuoteSectionModel
            {
                RemoteId = entity.Id,
                SectionId = entity.SectionId,
                QuoteId = entity.QuoteId,
                InvoiceId = entity.InvoiceId,
                Title = entity.Title,
                Order = entity.Order,
                IsPlaceHolder = entity.IsPlaceHolder,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted,
                LineItemList = lineItemList,
            };
        }
    }
}
