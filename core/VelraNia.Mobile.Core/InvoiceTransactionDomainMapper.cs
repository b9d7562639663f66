/*
 * Converts invoice transactions between the synced model and the local entity in both directions,
 * copying the payment fields one to one.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core
{
    public class InvoiceTransactionDomainMapper : Services.Mapping.IDomainMapper<InvoiceTransaction, InvoiceTransactionModel>
    {
        public InvoiceTransaction MapToEntity(InvoiceTransactionModel model)
        {
            // A missing RemoteId becomes Id 0. LocalInvoiceId is reset to 0 and IsSynced is set to
            // true, so every entity built here is marked as synced whatever the model holds.
            return new InvoiceTransaction
            {
                Id = model.RemoteId ?? 0,
                InvoiceTransactionId = model.InvoiceTransactionId,
                InvoiceId = model.InvoiceId,
                LocalInvoiceId = 0,
                Amount = model.Amount,
                Status = model.Status,
                Method = model.Method,
                MethodLabel = model.MethodLabel,
                TransactionDate = model.TransactionDate,
                ReferenceNumber = model.ReferenceNumber,
                WePayPaymentId = model.WePayPaymentId,
                IsSynced = true,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted
            };
        }

        public InvoiceTransactionModel MapToModel(InvoiceTransaction entity)
        {
            // A null InvoiceId on the entity becomes Guid.Empty in the model. The entity's Id
            // becomes RemoteId. LocalInvoiceId and IsSynced are not copied.
            return new InvoiceTransactionModel
            {
                RemoteId = entity.Id,
                InvoiceTransactionId = entity.InvoiceTransactionId,
                InvoiceId = entity.InvoiceId ?? Guid.Empty,
                Amount = entity.Amount,
                Status = entity.Status,
                Method = entity.Method,
                MethodLabel = entity.MethodLabel,
                TransactionDate = entity.TransactionDate,
                ReferenceNumber = entity.ReferenceNumber,
                WePayPaymentId = entity.WePayPaymentId,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted
            };
        }
    }
}
