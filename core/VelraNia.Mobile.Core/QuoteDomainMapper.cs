/*
 * Converts quotes between the QuoteModel shape and the Quote entity shape in both directions,
 * handing each nested collection of sections, requested changes, attachments and emails to one of
 * four mappers supplied through the constructor. Job and invoice lists hold plain ids and are not
 * converted element by element. Every output collection is non-null: a source list that is null or
 * empty becomes a new empty list. The class keeps no state beyond the four child mappers, which
 * are used in both directions.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core
{
    public class QuoteDomainMapper : IDomainMapper<Quote, QuoteModel>
    {
        private readonly IDomainMapper<QuoteSection, QuoteSectionModel> _quoteSectionDomainMapper;
        private readonly IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel> _quoteRequestedChangeDomainMapper;
        private readonly IDomainMapper<QuoteAttachment, QuoteAttachmentModel> _quoteAttachmentDomainMapper;
        private readonly IDomainMapper<QuoteEmail, QuoteEmailModel> _quoteEmailItemDomainMapper;

        public QuoteDomainMapper(IDomainMapper<QuoteSection, QuoteSectionModel> quoteSectionDomainMapper, 
                                 IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel> quoteRequestedChangeDomainMapper,
                                 IDomainMapper<QuoteAttachment, QuoteAttachmentModel> quoteAttachmentDomainMapper,
                                 IDomainMapper<QuoteEmail, QuoteEmailModel> quoteEmailItemDomainMapper)
        {
            _quoteSectionDomainMapper = quoteSectionDomainMapper;
            _quoteRequestedChangeDomainMapper = quoteRequestedChangeDomainMapper;
            _quoteAttachmentDomainMapper = quoteAttachmentDomainMapper;
            _quoteEmailItemDomainMapper = quoteEmailItemDomainMapper;
        }

        public Quote MapToEntity(QuoteModel model)
        {
            // Each child collection goes through its matching injected mapper, and ToList forces
            // the Select so the entity holds a filled list rather than a deferred query over the
            // model.
            var sectionList = !model.SectionList.IsNullOrEmpty() ? model.SectionList.Select((a) =>  _quoteSectionDomainMapper.MapToEntity(a)).ToList() : new List<QuoteSection>();
            var requestedChangeList = !model.RequestedChangeList.IsNullOrEmpty() ? model.RequestedChangeList.Select((a) => _quoteRequestedChangeDomainMapper.MapToEntity(a)).ToList() : new List<QuoteRequestedChange>();
            var attachmentList = !model.AttachmentList.IsNullOrEmpty() ? model.AttachmentList.Select((a) => _quoteAttachmentDomainMapper.MapToEntity(a)).ToList() : new List<QuoteAttachment>();
            var emailList = !model.EmailList.IsNullOrEmpty() ? model.EmailList.Select((a) => _quoteEmailItemDomainMapper.MapToEntity(a)).ToList() : new List<QuoteEmail>();
            // Job and invoice ids need no conversion, but ToList still gives the entity its own
            // list instead of the model's instance.
            var jobList = !model.JobList.IsNullOrEmpty() ? model.JobList.ToList() : new List<int>();
            var invoiceList = !model.InvoiceList.IsNullOrEmpty() ? model.InvoiceList.ToList() : new List<Guid>();

            // A model without a RemoteId yields Id 0: RemoteId null gives Id 0, while RemoteId 42
            // gives 42. LocalCustomerId is always null, IsSynced always true and RecordUpdated
            // always false, whatever the model holds. A null DiscountType becomes the default
            // value of its underlying type.
            return new Quote()
            {
                Id = model.RemoteId ?? 0,
                QuoteId = model.QuoteId,
                LocalCustomerId = null,
                CustomerId = model.CustomerId,
                QuoteDisplayId = model.QuoteDisplayId,
                IssueDate = model.IssueDate,
                Status = model.Status,
                StatusChangeDate = model.StatusChangeDate,
                DiscountType = model.DiscountType.GetValueOrDefault(),
                DiscountValue = model.DiscountValue,
                Message = model.Message,
                Footer = model.Footer,
                IsSynced = true,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                RecordUpdated = false,
                SectionList = sectionList,
                RequestedChangeList = requestedChangeList,
                AttachmentList = attachmentList,
                EmailList = emailList,
                JobList = jobList,
                InvoiceList = invoiceList
            };
        }

        public QuoteModel MapToModel(Quote entity)
        {
            // Unlike MapToEntity, non-empty job and invoice lists are assigned as they are, so the
            // returned model shares the same list instances with the entity.
            var jobList = !entity.JobList.IsNullOrEmpty() ? entity.JobList : new List<int>();
            var invoiceList = !entity.InvoiceList.IsNullOrEmpty() ? entity.InvoiceList : new List<Guid>();
            var sectionList = !entity.SectionList.IsNullOrEmpty() ? entity.SectionList.Select((a) => _quoteSectionDomainMapper.MapToModel(a)).ToList() : new List<QuoteSectionModel>();
            var requestedChangeList = !entity.RequestedChangeList.IsNullOrEmpty() ? entity.RequestedChangeList.Select((a) => _quoteRequestedChangeDomainMapper.MapToModel(a)).ToList() : new List<QuoteRequestedChangeModel>();
            var attachmentList = !entity.AttachmentList.IsNullOrEmpty() ? entity.AttachmentList.Select((a) => _quoteAttachmentDomainMapper.MapToModel(a)).ToList() : new List<QuoteAttachmentModel>();
            var emailList = !entity.EmailList.IsNullOrEmpty() ? entity.EmailList.Select((a) => _quoteEmailItemDomainMapper.MapToModel(a)).ToList() : new List<QuoteEmailModel>();

            // IsSynced, RecordUpdated and LocalCustomerId are not carried into the model. RemoteId
            // is set even when Id is 0, so a model with RemoteId null that is mapped to an entity
            // and back returns with RemoteId 0.
            return new QuoteModel()
            {
                RemoteId = entity.Id,
                QuoteId = entity.QuoteId,
                CustomerId = entity.CustomerId,
                QuoteDisplayId = entity.QuoteDisplayId,
                IssueDate = entity.IssueDate,
                Status = entity.Status,
                StatusChangeDate = entity.StatusChangeDate,
                DiscountType = entity.DiscountType,
                DiscountValue = entity.DiscountValue,
                Message = entity.Message,
                Footer = entity.Footer,
                JobList = jobList,
                InvoiceList = invoiceList,
                SectionList = sectionList,
                RequestedChangeList = requestedChangeList,
                AttachmentList = attachmentList,
                EmailList = emailList,                
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted
            };
        }
    }
}
