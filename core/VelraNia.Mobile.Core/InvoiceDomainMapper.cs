/*
 * Converts invoices between the model shape and the domain entity shape in both directions. Scalar
 * fields are copied one to one, and each nested collection is handed to the matching child mapper
 * supplied through the constructor. Section, attachment, email and transaction items go through
 * their own mappers element by element, while job ids and quote Guids are copied into new lists.
 * Whenever IsNullOrEmpty reports a source collection as null or empty, the target gets a fresh
 * empty list, so every collection property of the result holds a list object.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core
{
    public class InvoiceDomainMapper : IDomainMapper<Invoice, InvoiceModel>
    {
        /// <summary>
        /// Both mapping directions use these child mappers, and each one is called once per element
        /// of its collection.
        /// </summary>
        private readonly IDomainMapper<QuoteSection, QuoteSectionModel> _quoteSectionDomainMapper;
        private readonly IDomainMapper<InvoiceAttachment, InvoiceAttachmentModel> _invoiceAttachmentDomainMapper;
        private readonly IDomainMapper<InvoiceEmail, InvoiceEmailModel> _invoiceEmailDomainMapper;
        private readonly IDomainMapper<InvoiceTransaction, InvoiceTransactionModel> _invoiceTransactionDomainMapper;

        /// <summary>
        /// Keeps the four child mappers exactly as passed in; nothing checks them here, so a
        /// missing one only shows up when a non-empty collection of its kind is mapped.
        /// </summary>
        public InvoiceDomainMapper(IDomainMapper<QuoteSection, QuoteSectionModel> quoteSectionDomainMapper,
            IDomainMapper<InvoiceAttachment, InvoiceAttachmentModel> invoiceAttachmentDomainMapper,
            IDomainMapper<InvoiceEmail, InvoiceEmailModel> invoiceEmailDomainMapper,
            IDomainMapper<InvoiceTransaction, InvoiceTransactionModel> invoiceTransactionDomainMapper)
        {
            _quoteSectionDomainMapper = quoteSectionDomainMapper;
            _invoiceAttachmentDomainMapper = invoiceAttachmentDomainMapper;
            _invoiceEmailDomainMapper = invoiceEmailDomainMapper;
            _invoiceTransactionDomainMapper = invoiceTransactionDomainMapper;
        }

        /// <summary>
        /// Every entity built here has IsSynced set to true, whatever state the model came from;
        /// the child entities are produced by the child mappers before the invoice itself is
        /// assembled.
        /// </summary>
        public Invoice MapToEntity(InvoiceModel invoiceModel)
        {
            // ToList forces the Select to run at once, so all section mappings happen during this
            // call rather than later when the list is enumerated.
            var sectionList = !invoiceModel.SectionList.IsNullOrEmpty()
                ? invoiceModel.SectionList.Select(a =>
                {
                    return _quoteSectionDomainMapper.MapToEntity(a);
                }).ToList()
                : new List<QuoteSection>();
            var attachmentList = !invoiceModel.AttachmentList.IsNullOrEmpty()
                ? invoiceModel.AttachmentList.Select(a =>
                {
                    return _invoiceAttachmentDomainMapper.MapToEntity(a);
                }).ToList()
                : new List<InvoiceAttachment>();
            var emailList = !invoiceModel.EmailList.IsNullOrEmpty()
                ? invoiceModel.EmailList.Select(a =>
                {
                    return _invoiceEmailDomainMapper.MapToEntity(a);
                }).ToList()
                : new List<InvoiceEmail>();
            var transactionList = !invoiceModel.TransactionList.IsNullOrEmpty()
                ? invoiceModel.TransactionList.Select(a =>
                {
                    return _invoiceTransactionDomainMapper.MapToEntity(a);
                }).ToList()
                : new List<InvoiceTransaction>();
            // Job ids and quote Guids need no child mapper, but ToList still copies them into a
            // new list, so the entity does not share the model's collection object.
            var jobList = !invoiceModel.JobList.IsNullOrEmpty()
                ? invoiceModel.JobList.ToList()
                : new List<int>();
            var quoteList = !invoiceModel.QuoteList.IsNullOrEmpty()
                ? invoiceModel.QuoteList.ToList()
                : new List<System.Guid>();
            // GetValueOrDefault turns a null RemoteId into the default value of the Id type, so a
            // model with no RemoteId yields an entity with that default Id, for example 0 for a
            // numeric id. DiscountType and QuoteList are stored under the differently named
            // DiscountTypeCode and QuoteGuidList.
            return new Invoice
            {
                Id = invoiceModel.RemoteId.GetValueOrDefault(),
                InvoiceId = invoiceModel.InvoiceId,
                CustomerId = invoiceModel.CustomerId,
                InvoiceDisplayId = invoiceModel.InvoiceDisplayId,
                IssueDate = invoiceModel.IssueDate,
                DueDate = invoiceModel.DueDate,
                DueDateType = invoiceModel.DueDateType,
                Status = invoiceModel.Status,
                StatusChangeDate = invoiceModel.StatusChangeDate,
                DiscountTypeCode = invoiceModel.DiscountType,
                DiscountValue = invoiceModel.DiscountValue,
                Message = invoiceModel.Message,
                Footer = invoiceModel.Footer,
                IsSynced = true,
                DateCreated = invoiceModel.DateCreated,
                DateUpdated = invoiceModel.DateUpdated,
                DateDeleted = invoiceModel.DateDeleted,
                SectionList = sectionList,
                AttachmentList = attachmentList,
                EmailList = emailList,
                TransactionList = transactionList,
                JobList = jobList,
                QuoteGuidList = quoteList,
            };
        }

        /// <summary>
        /// Reverses MapToEntity: the entity Id becomes RemoteId, DiscountTypeCode becomes
        /// DiscountType and QuoteGuidList becomes QuoteList. IsSynced is not carried over, so a
        /// round trip back through MapToEntity sets it to true regardless of the original entity.
        /// </summary>
        public InvoiceModel MapToModel(Invoice entity)
        {
            var sectionList = !entity.SectionList.IsNullOrEmpty()
                ? entity.SectionList.Select(a =>
                {
                    return _quoteSectionDomainMapper.MapToModel(a);
                }).ToList()
                : new List<QuoteSectionModel>();
            var attachmentList = !entity.AttachmentList.IsNullOrEmpty()
                ? entity.AttachmentList.Select(a =>
                {
                    return _invoiceAttachmentDomainMapper.MapToModel(a);
                }).ToList()
                : new List<InvoiceAttachmentModel>();
            var emailList = !entity.EmailList.IsNullOrEmpty()
                ? entity.EmailList.Select(a =>
                {
                    return _invoiceEmailDomainMapper.MapToModel(a);
                }).ToList()
                : new List<InvoiceEmailModel>();
            var transactionList = !entity.TransactionList.IsNullOrEmpty()
                ? entity.TransactionList.Select(a =>
                {
                    return _invoiceTransactionDomainMapper.MapToModel(a);
                }).ToList()
                : new List<InvoiceTransactionModel>();
            // As in MapToEntity, empty or missing id collections become new empty lists rather
            // than being passed through.
            var jobList = !entity.JobList.IsNullOrEmpty()
                ? entity.JobList.ToList()
                : new List<int>();
            var quoteList = !entity.QuoteGuidList.IsNullOrEmpty()
                ? entity.QuoteGuidList.ToList()
                : new List<System.Guid>();
            return new InvoiceModel
            {
                RemoteId = entity.Id,
                InvoiceId = entity.InvoiceId,
                CustomerId = entity.CustomerId,
                InvoiceDisplayId = entity.InvoiceDisplayId,
                IssueDate = entity.IssueDate,
                DueDate = entity.DueDate,
                DueDateType = entity.DueDateType,
                Status = entity.Status,
                StatusChangeDate = entity.StatusChangeDate,
                DiscountType = entity.DiscountTypeCode,
                DiscountValue = entity.DiscountValue,
                Message = entity.Message,
                Footer = entity.Footer,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted,
                SectionList = sectionList,
                AttachmentList = attachmentList,
                EmailList = emailList,
                TransactionList = transactionList,
                JobList = jobList,
                QuoteList = quoteList,
            };
        }
    }
}
