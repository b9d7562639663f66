/*
 * Converts a single quote email between QuoteEmailModel and QuoteEmail. Toward the entity, a
 * missing RemoteId becomes Id 0, LocalQuoteId is always 0 and IsSynced is always true. Toward the
 * model, those local fields are dropped and Id is copied into RemoteId unchanged.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    public class QuoteEmailDomainMapper : IDomainMapper<QuoteEmail, QuoteEmailModel>
    {
        public QuoteEmail MapToEntity(QuoteEmailModel model)
        {
            return new QuoteEmail()
            {
                Id = model.RemoteId ?? 0,
                QuoteEmailId = model.QuoteEmailId,
                LocalQuoteId = 0,
                QuoteId = model.QuoteId,
                Email = model.Email,
                IsSynced = true
            };
        }

        public QuoteEmailModel MapToModel(QuoteEmail entity)
        {
            return new QuoteEmailModel()
            {
                RemoteId = entity.Id,
                QuoteEmailId = entity.QuoteEmailId,
                QuoteId = entity.QuoteId,
                Email = entity.Email
            };
        }
    }
}
