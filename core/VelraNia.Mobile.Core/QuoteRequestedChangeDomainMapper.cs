/*
 * Converts between the QuoteRequestedChange entity and its model in both directions, copying the
 * fields they share.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
	public class QuoteRequestedChangeDomainMapper : IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel>
	{
		public QuoteRequestedChange MapToEntity(QuoteRequestedChangeModel model)
		{
			// A missing RemoteId becomes Id 0. Mapped entities are flagged as synced, and
			// LocalQuoteId is reset to 0.
			var entity = new QuoteRequestedChange
			{
				Id = model.RemoteId.GetValueOrDefault(),
				QuoteRequestedChangeId = model.QuoteRequestedChangeId,
				LocalQuoteId = 0,
				QuoteId = model.QuoteId,
				Message = model.Message,
				DateCreated = model.DateCreated,
				EmployeeId = model.EmployeeId,

				IsSynced = true
			};
			
			return entity;
		}

		public QuoteRequestedChangeModel MapToModel(QuoteRequestedChange entity)
		{
			// Only scalar fields are copied. The Employee object and sync flags are not carried
			// into the model.
			var model = new QuoteRequestedChangeModel
			{
				RemoteId = entity.Id,
				QuoteRequestedChangeId = entity.QuoteRequestedChangeId,
				QuoteId = entity.QuoteId,
				Message = entity.Message,
				DateCreated = entity.DateCreated,
				EmployeeId = entity.EmployeeId
			};
			
			return model;
		}
	}
}
