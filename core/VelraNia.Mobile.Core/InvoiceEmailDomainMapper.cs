/*
 * Maps a single invoice email address record between model and entity, copying the ids and the
 * address; entities built from a model always get LocalInvoiceId 0 and IsSynced true, and neither
 * value is copied back to the model.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    public class InvoiceEmailDomainMapper : IDomainMapper<InvoiceEmail, InvoiceEmailModel>
    {
        public InvoiceEmail MapToEntity(InvoiceEmailModel model)
        {
            return new InvoiceEmail
            {
                Id = model.RemoteId.GetValueOrDefault(),
                InvoiceEmailId = model.InvoiceEmailId,
                LocalInvoiceId = 0,
                InvoiceId = model.InvoiceId,
                Email = model.Email,
                IsSynced = true,
            };
        }

        public InvoiceEmailModel MapToModel(InvoiceEmail entity)
        {
            // RemoteId is filled directly from the entity Id.
            return new InvoiceEmailModel
            {
                RemoteId = entity.Id,
                InvoiceEmailId = entity.InvoiceEmailId,
                InvoiceId = entity.InvoiceId,
                Email = entity.Email,
            };
        }
    }
}
