/*
 * Converts quote line items and their taxes between model and entity shapes, in both directions.
 * The line item mapper copies scalar fields itself and hands each tax entry to an injected tax
 * mapper, and the second class here can serve as that mapper. Entities built from models get
 * zeroed local ids, null local quote, invoice and section ids, and are marked synced.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    public class QuoteLineItemDomainMapper : IDomainMapper<QuoteLineItem, QuoteLineItemModel>
    {
	    /// <summary>
	    /// Called once per tax entry in both MapToEntity and MapToModel.
	    /// </summary>
	    private readonly IDomainMapper<QuoteLineItemTax, QuoteLineItemTaxModel> _quoteLineItemTaxDomainMapper;
	    public QuoteLineItemDomainMapper(IDomainMapper<QuoteLineItemTax, QuoteLineItemTaxModel> quoteLineItemTaxDomainMapper)
	    {
		    _quoteLineItemTaxDomainMapper = quoteLineItemTaxDomainMapper;
	    }
        public QuoteLineItem MapToEntity(QuoteLineItemModel model)
        {
			// Each tax model is converted through the injected mapper. When IsNullOrEmpty reports
			// true, a new empty list is used instead, so the entity always receives a list object.
			// Clock event ids are copied into a new list by ToList.
			var taxList = (model.TaxList.IsNullOrEmpty() == false) ? model.TaxList.Select(taxModel => _quoteLineItemTaxDomainMapper.MapToEntity(taxModel)).ToList() : new List<QuoteLineItemTax>();
	        var clockEventList = (model.ClockEventList.IsNullOrEmpty() == false) ? model.ClockEventList.ToList() : new List<int>();

            // A missing RemoteId becomes Id 0. The local ids are reset rather than taken from the
            // model, since the model carries none.
            var toRet = new QuoteLineItem
                            {
								Id = model.RemoteId ?? 0,
				                LocalSectionId = 0,
				                SectionId = null,
				                LocalQuoteId = null,
				                QuoteId = model.QuoteId,
				                LocalInvoiceId = null,
				                InvoiceId = model.InvoiceId,
								Title = model.Title,
								Description = model.Description,
								Quantity = model.Quantity,
		                        Rate = model.Rate,
                                Total = model.Total,
								LineItemId = model.LineItemId,
				                Order = model.Order,
                                IsSynced = true,
                                DateCreated = model.DateCreated,
				                DateUpdated = model.DateUpdated,
				                DateDeleted = model.DateDeleted,
								TaxList = taxList,
				                ClockEventList = clockEventList
                            };

            return toRet;
        }

        public QuoteLineItemModel MapToModel(QuoteLineItem entity)
        {
			// Mirrors MapToEntity, except that local ids and IsSynced have no model counterpart
			// and are dropped.
			var taxList = (entity.TaxList.IsNullOrEmpty() == false) ? entity.TaxList.Select(tax => _quoteLineItemTaxDomainMapper.MapToModel(tax)).ToList() : new List<QuoteLineItemTaxModel>();
	        var clockEventList = (entity.ClockEventList.IsNullOrEmpty() == false) ? entity.ClockEventList.ToList() : new List<int>();

            var toRet = new QuoteLineItemModel
                            {
								RemoteId = entity.Id,
								QuoteId = entity.QuoteId,
				                InvoiceId = entity.InvoiceId,
				                Title = entity.Title,
								Description = entity.Description,
								Quantity = entity.Quantity,
                                Rate = entity.Rate,
                                Total = entity.Total,
								LineItemId = entity.LineItemId,
				                Order = entity.Order,
				                DateCreated = entity.DateCreated,
				                DateUpdated = entity.DateUpdated,
				                DateDeleted = entity.DateDeleted,
								TaxList = taxList,
				                ClockEventList = clockEventList
                            };

            return toRet;
        }
    }

	/// <summary>
	/// Maps a single flat tax record with no nested lists.
	/// </summary>
	public class QuoteLineItemTaxDomainMapper : IDomainMapper<QuoteLineItemTax, QuoteLineItemTaxModel>
	{
		public QuoteLineItemTax MapToEntity(QuoteLineItemTaxModel model)
		{
			// As with line items, a null RemoteId becomes 0. The new tax is marked synced and not
			// deleted.
			var toRet = new QuoteLineItemTax
				            {
					            Id = model.RemoteId ?? 0,
					            LocalLineItemId = 0,
					            LineItemId = model.LineItemId,
					            Description = model.Description,
					            Rate = model.Rate,
					            IsSynced = true,
					            IsDeleted = false
				            };

			return toRet;
		}

		public QuoteLineItemTaxModel MapToModel(QuoteLineItemTax entity)
		{
			// LocalLineItemId, IsSynced and IsDeleted are not carried over to the model.
			var toRet = new QuoteLineItemTaxModel
				            {
					            RemoteId = entity.Id,
					            LineItemId = entity.LineItemId,
					            Description = entity.Description,
					            Rate = entity.Rate,
				            };

			return toRet;
		}
	}
}
