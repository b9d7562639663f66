/*
 * Wires the quote and invoice features into an Autofac container. Each registration is a lambda
 * that resolves its collaborators from the context and passes them to a constructor, exposed under
 * an interface. Data access objects nest (quote, sections, line items, then taxes and clock
 * events), and the mappers nest the same way; the two services at the top combine data access,
 * mappers, web API, network status and sync settings. The lambdas run only when a type is
 * resolved, so the order of the Register calls does not matter, but every type they resolve must
 * be registered in the same container.
 */
using System;
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    /// <summary>
    /// Registers each component through an explicit lambda rather than by scanning, so constructor
    /// arguments are chosen and ordered here and must match the constructor signatures.
    /// </summary>
    public class QuoteModule : AutoRegisterModule
    {
        /// <summary>
        /// Only the last registration sets a lifetime; all the others use Autofac's default, so
        /// each resolve builds a new object graph.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Resolving the quote data access also builds the section, line item, tax and clock
            // event data access chain below it. IDataAccess<QuoteJob>, IDataAccess<QuoteEmail> and
            // IDataAccess<Customer> are not registered here, so the container must get them from
            // other registrations or this resolve throws.
            builder.Register((ctx) =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var quoteSectionDataAccess = ctx.Resolve<IDataAccess<QuoteSection>>();
                var quoteRequestedChangeDataAccess = ctx.Resolve<IDataAccess<QuoteRequestedChange>>();
                var quoteAttachmentDataAccess = ctx.Resolve<IDataAccess<QuoteAttachment>>();
                var quoteEmailDataAccess = ctx.Resolve<IDataAccess<QuoteEmail>>();
                var quoteJobDataAccess = ctx.Resolve<IDataAccess<QuoteJob>>();
                var customerDataAccess = ctx.Resolve<IDataAccess<Customer>>();
                // The arguments are positional, so the order must follow the QuoteDataAccess
                // constructor; swapping two of the same interface shape would still compile only
                // if their generic types match.
                return new QuoteDataAccess(db, quoteSectionDataAccess, quoteRequestedChangeDataAccess, quoteAttachmentDataAccess, 
                    quoteEmailDataAccess, quoteJobDataAccess, customerDataAccess);
            }).As<IDataAccess<Quote>>();

            // Invoices reuse the QuoteSection data access, so invoice sections go through the same
            // section and line item chain as quotes, and a change to that chain affects both.
            builder.Register((ctx) =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var quoteSectionDataAccess = ctx.Resolve<IDataAccess<QuoteSection>>();
                var invoiceAttachmentDataAccess = ctx.Resolve<IDataAccess<InvoiceAttachment>>();
                var invoiceEmailDataAccess = ctx.Resolve<IDataAccess<InvoiceEmail>>();
                var invoiceTransactionDataAccess = ctx.Resolve<IDataAccess<InvoiceTransaction>>();
                var invoiceJobDataAccess = ctx.Resolve<IDataAccess<InvoiceJob>>();
                var quoteInvoiceDataAccess = ctx.Resolve<IDataAccess<QuoteInvoice>>();
                var customerDataAccess = ctx.Resolve<IDataAccess<Customer>>();
                return new InvoiceDataAccess(db, quoteSectionDataAccess, invoiceAttachmentDataAccess, invoiceEmailDataAccess, invoiceTransactionDataAccess,
                    invoiceJobDataAccess, quoteInvoiceDataAccess, customerDataAccess);
            }).As<IDataAccess<Invoice>>();

            // Sections depend on line items and line items depend on taxes and clock events, which
            // forms a one-way chain. A back-reference from a lower level to a higher one would
            // make Autofac report a circular dependency at resolve time.
            builder.Register((ctx) =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var quoteLineItemDataAccess = ctx.Resolve<IDataAccess<QuoteLineItem>>();

                return new QuoteSectionDataAccess(db, quoteLineItemDataAccess);
            }).As<IDataAccess<QuoteSection>>();

            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var quoteLineItemTaxDataAccess = ctx.Resolve<IDataAccess<QuoteLineItemTax>>();
                var quoteLineItemClockEventDataAccess = ctx.Resolve<IDataAccess<QuoteLineItemClockEvent>>();

                return new QuoteLineItemDataAccess(db, quoteLineItemTaxDataAccess, quoteLineItemClockEventDataAccess);
            }).As<IDataAccess<QuoteLineItem>>();

            // Quote and invoice attachments both wrap the shared IDataAccess<Attachment>, which is
            // registered outside this method.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var attachmentDataAccess = ctx.Resolve<IDataAccess<Attachment>>();

                return new QuoteAttachmentDataAccess(db, attachmentDataAccess);
            }).As<IDataAccess<QuoteAttachment>>();

            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var attachmentDataAccess = ctx.Resolve<IDataAccess<Attachment>>();

                return new InvoiceAttachmentDataAccess(db, attachmentDataAccess);
            }).As<IDataAccess<InvoiceAttachment>>();

            // Requested changes need employee data access, which is resolved from the container
            // rather than built here.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var employeeDataAccess = ctx.Resolve<IDataAccess<Employee>>();

                return new QuoteRequestedChangeDataAccess(db, employeeDataAccess);
            }).As<IDataAccess<QuoteRequestedChange>>();

            // The quote mapper mirrors the data access nesting by delegating sections, requested
            // changes, attachments and emails to their own mappers.
            builder.Register(ctx =>
            {
                var quoteSectionMapper = ctx.Resolve<IDomainMapper<QuoteSection, QuoteSectionModel>>();
                var quoteRequestedChangeMapper = ctx.Resolve<IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel>>();
                var quoteAttachmentMapper = ctx.Resolve<IDomainMapper<QuoteAttachment, QuoteAttachmentModel>>();
                var quoteEmailMapper = ctx.Resolve<IDomainMapper<QuoteEmail, QuoteEmailModel>>();

                return new QuoteDomainMapper(quoteSectionMapper, quoteRequestedChangeMapper, quoteAttachmentMapper, quoteEmailMapper);
            }).As<IDomainMapper<Quote, QuoteModel>>();

            // The invoice mapper takes the same QuoteSection mapper as quotes, so section and line
            // item mapping rules apply equally to invoices.
            builder.Register(ctx =>
            {
                var quoteSectionMapper = ctx.Resolve<IDomainMapper<QuoteSection, QuoteSectionModel>>();
                var invoiceAttachmentMapper = ctx.Resolve<IDomainMapper<InvoiceAttachment, InvoiceAttachmentModel>>();
                var invoiceEmailMapper = ctx.Resolve<IDomainMapper<InvoiceEmail, InvoiceEmailModel>>();
                var invoiceTransactionMapper = ctx.Resolve<IDomainMapper<InvoiceTransaction, InvoiceTransactionModel>>();

                return new InvoiceDomainMapper(quoteSectionMapper, invoiceAttachmentMapper, invoiceEmailMapper, invoiceTransactionMapper);
            }).As<IDomainMapper<Invoice, InvoiceModel>>();

            builder.Register(ctx =>
            {
                // AttachmentModel resolves through the alias to the Models type, because an alias
                // declared inside the namespace takes precedence over same-named types from the
                // imported namespaces.
                return new InvoiceSendDomainMapper(ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>());
            }).As<IDomainMapper<InvoiceSend, InvoiceSendModel>>();

            builder.Register(ctx =>
            {
                return new QuoteLineItemDomainMapper(ctx.Resolve<IDomainMapper<QuoteLineItemTax, QuoteLineItemTaxModel>>());
            }).As<IDomainMapper<QuoteLineItem, QuoteLineItemModel>>();

            // Has no dependencies, so the lambda only constructs the mapper; it is the bottom of
            // the section, line item and tax mapper chain.
            builder.Register(ctx => new QuoteLineItemTaxDomainMapper()).As<IDomainMapper<QuoteLineItemTax, QuoteLineItemTaxModel>>();

            builder.Register(ctx =>
            {
                return new QuoteSectionDomainMapper(ctx.Resolve<IDomainMapper<QuoteLineItem, QuoteLineItemModel>>());
            }).As<IDomainMapper<QuoteSection, QuoteSectionModel>>();

            builder.Register(ctx => new QuoteRequestedChangeDomainMapper()).As<IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel>>();

            // QuoteSend, QuoteAttachment and InvoiceAttachment mappers each get the shared
            // attachment mapper, so attachment mapping changes show up in all three.
            builder.Register(ctx =>
            {
                var attachmentMapper = ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>();
                return new QuoteSendDomainMapper(attachmentMapper);
            }).As<IDomainMapper<QuoteSend, QuoteSendModel>>();

            builder.Register(ctx =>
            {
                var attachmentMapper = ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>();
                return new QuoteAttachmentDomainMapper(attachmentMapper);
            }).As<IDomainMapper<QuoteAttachment, QuoteAttachmentModel>>();

            builder.Register(ctx =>
            {
                var attachmentMapper = ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>();
                return new InvoiceAttachmentDomainMapper(attachmentMapper);
            }).As<IDomainMapper<InvoiceAttachment, InvoiceAttachmentModel>>();

            // Email, settings and transaction mappers take no collaborators and are created fresh
            // on each resolve.
            builder.Register(ctx => new QuoteEmailDomainMapper()).As<IDomainMapper<QuoteEmail, QuoteEmailModel>>();
            builder.Register(ctx => new InvoiceEmailDomainMapper()).As<IDomainMapper<InvoiceEmail, InvoiceEmailModel>>();

            builder.Register(ctx => new QuoteSettingsDomainMapper()).As<IDomainMapper<QuoteSettings, QuoteSettingsModel>>();

            builder.Register(ctx => new InvoiceTransactionDomainMapper()).As<IDomainMapper<InvoiceTransaction, InvoiceTransactionModel>>();
                
            // The quote service sits at the top of the graph. Resolving it triggers construction
            // of the full quote data access and mapper trees, plus the network status, sync
            // settings and quote API services.
            builder.Register(ctx =>
            {
                var quoteDataAccess = ctx.Resolve<IDataAccess<Quote>>();
                var quoteJobDataAccess = ctx.Resolve<IDataAccess<QuoteJob>>();
                var quoteRequestedChangeDataAccess = ctx.Resolve<IDataAccess<QuoteRequestedChange>>();
                var quoteStatusHistoryDataAccess = ctx.Resolve<IDataAccess<QuoteStatusHistory>>();
                var quoteSettingsDataAccess = ctx.Resolve<IDataAccess<QuoteSettings>>();
                var quoteMapper = ctx.Resolve<IDomainMapper<Quote, QuoteModel>>();
                var quoteRequestedChangeMapper = ctx.Resolve<IDomainMapper<QuoteRequestedChange, QuoteRequestedChangeModel>>();
                var quoteSendMapper = ctx.Resolve<IDomainMapper<QuoteSend, QuoteSendModel>>();
                var quoteSettingsMapper = ctx.Resolve<IDomainMapper<QuoteSettings, QuoteSettingsModel>>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var syncSettingsService = ctx.Resolve<ISyncSettingsService>();
                var quoteApi = ctx.Resolve<IQuoteApi>();
                // Resolving Func<User> instead of User gives the service a delegate, so the user
                // is looked up when the delegate is called rather than once when the service is
                // built.
                var userProvider = ctx.Resolve<Func<User>>();
                // Thirteen positional arguments must match the QuoteService constructor order
                // exactly; several share the IDataAccess or IDomainMapper shape, so only their
                // generic types catch a misordering.
                return new QuoteService(quoteDataAccess, quoteJobDataAccess, quoteRequestedChangeDataAccess, quoteStatusHistoryDataAccess, 
                quoteSettingsDataAccess, quoteMapper, quoteRequestedChangeMapper, quoteSendMapper, quoteSettingsMapper, networkStatus, syncSettingsService, quoteApi, userProvider);
            }).As<IQuoteService>();

            // The invoice service takes the transaction data access and mapper directly as well as
            // through the invoice data access and mapper. Each resolve under the default lifetime
            // gives these separate instances.
            builder.Register(ctx =>
            {
                var invoiceDataAccess = ctx.Resolve<IDataAccess<Invoice>>();
                var invoiceJobDataAccess = ctx.Resolve<IDataAccess<InvoiceJob>>();
                var invoiceTransactionDataAccess = ctx.Resolve<IDataAccess<InvoiceTransaction>>();
                var invoiceMapper = ctx.Resolve<IDomainMapper<Invoice, InvoiceModel>>();
                var invoiceSendMapper = ctx.Resolve<IDomainMapper<InvoiceSend, InvoiceSendModel>>();
                var invoiceTransactionMapper = ctx.Resolve<IDomainMapper<InvoiceTransaction, InvoiceTransactionModel>>();
                var syncSettingsService = ctx.Resolve<ISyncSettingsService>();
                var invoiceApi = ctx.Resolve<IInvoiceApi>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                // Like the quote service, it receives a delegate for the current user instead of a
                // fixed User instance.
                var userProvider = ctx.Resolve<Func<User>>();
                return new InvoiceService(invoiceDataAccess, invoiceJobDataAccess, invoiceTransactionDataAccess,
                    invoiceMapper, invoiceSendMapper, invoiceTransactionMapper, syncSettingsService, invoiceApi, networkStatus, userProvider);
            }).As<IInvoiceService>();

            // The only SingleInstance registration, so every consumer of
            // IQuoteCommunicationTabService shares one CommunicationTabService for the container's
            // lifetime, and any state it holds is shared with them.
            builder.Register(ctx => new CommunicationTabService()).As<IQuoteCommunicationTabService>().SingleInstance();
        }
    }
}
