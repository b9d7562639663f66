/*
 * Registers with Autofac one factory for each quote screen driver, plus an invoice search picker
 * driver. Every factory except the main list one reads a typed parameter supplied by the caller at
 * resolve time. Each factory resolves its view and services from the container and constructs the
 * driver directly, matching that driver's own constructor order. Every registration is exposed as
 * a base driver or picker type, so callers ask for ViewDriver of a view interface rather than the
 * concrete class. Every registration is also ExternallyOwned, so the container never disposes
 * these drivers and their lifetime belongs to whoever resolves them.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.Invoices.InvoiceSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Quotes.LineItem;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;

namespace VelraNia.Mobile.UI.Quotes
{
    public class QuoteModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Exposed as the picker base type keyed by both view and item type, not as ViewDriver.
            // The caller must pass a QuoteSearchViewParams, or TypedAs finds no matching parameter
            // and resolution fails.
            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IQuotePickerView>();
                var reportingService = ctx.Resolve<IReportingService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var param = paramz.TypedAs<QuoteSearchViewParams>();
                var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                return new QuoteSearchIndexViewDriver(view, param, reportingService, networkStatus, pushObjectEventNotification);
            }).As<PickerViewDriverBase<IQuotePickerView, QuotePickerItem>>().ExternallyOwned();

            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IQuoteDetailsView>();
                    var param = paramz.TypedAs<QuoteDetailsViewParam>();
                    var quoteService = ctx.Resolve<IQuoteService>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    var configuration = ctx.Resolve<Configuration>();
                    var quoteCommunicationService = ctx.Resolve<IQuoteCommunicationTabService>();
                    var viewFactory = ctx.Resolve<IViewFactory>();
                    // Func<User> is resolved instead of User, so the driver gets a factory and
                    // reads the current user when it calls it rather than once at construction.
                    var userProvider = ctx.Resolve<Func<User>>();
                    var employeeService = ctx.Resolve<IEmployeeService>();
                    var networkStatus = ctx.Resolve<INetworkStatus>();
                    var pickerHelper = ctx.Resolve<IPickerHelper>();
                    var customerService = ctx.Resolve<ICustomerService>();

                    return new QuoteDetailsViewDriver(
                   view,
                   param,
                   reportingService,
                   quoteService,
                   configuration,
                   quoteCommunicationService,
                   userProvider,
                   employeeService,
                   networkStatus,
                   viewFactory,
                   pickerHelper,
                   customerService);
                })
                .As<ViewDriver<IQuoteDetailsView>>()
                .ExternallyOwned();

            //Register Summary Items
            builder
               .Register((ctx, entityParams) =>
               {
                   // The caller passes a single Tuple holding the summary parameter and the entity
                   // object. TypedAs matches on that exact tuple type, which is then deconstructed
                   // into its two parts.
                   var (summaryItems, entity) = entityParams.TypedAs<Tuple<QuoteSummaryEntityParam, object>>();
                   var view = ctx.Resolve<IQuoteCommunicationIndexView>();
                   var viewFactory = ctx.Resolve<IViewFactory>();
                   // The model is constructed here rather than resolved, so each driver gets its
                   // own model built over the summary items it was given.
                   var model = new QuoteCommunicationModel(viewFactory, summaryItems);
                   var communicationService = ctx.Resolve<IQuoteCommunicationTabService>();
                   return new QuoteCommunicationIndexViewDriver(view, entity, model, communicationService, viewFactory);
               })
               .As<ViewDriver<IQuoteCommunicationIndexView>>()
               .ExternallyOwned();

            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IQuoteSummaryView>();
                    // The summary and requested-changes drivers both read QuoteSummaryEntityParam,
                    // so the same parameter object can feed either screen.
                    var param = paramz.TypedAs<QuoteSummaryEntityParam>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    var attachmentMapper = ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>();

                    return new QuoteSummaryViewDriver(view, param, reportingService, attachmentMapper);
                })
              .As<ViewDriver<IQuoteSummaryView>>()
              .ExternallyOwned();

            //Register Requested Changes
            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IQuoteRequestedChangesView>();
                    var param = paramz.TypedAs<QuoteSummaryEntityParam>();
                    var reportingService = ctx.Resolve<IReportingService>();

                    return new QuoteRequestedChangesViewDriver(view, param, reportingService);
                })
                .As<ViewDriver<IQuoteRequestedChangesView>>()
                .ExternallyOwned();


            builder
                .Register((ctx, paramz) =>
                {
                    var editView = ctx.Resolve<IQuoteRequestedChangesEditView>();

                    // This driver takes its parameter before the view, unlike most others, and
                    // needs no services.
                    return new QuoteRequestedChangesEditViewDriver(paramz.TypedAs<QuoteRequestChangesEditParam>(), editView);
                })
                .As<ViewDriver<IQuoteRequestedChangesEditView>>()
                .ExternallyOwned();

            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IQuotesStatusPickerView>();
                    var parameter = paramz.TypedAs<QuoteStatusPickerParam>();
                    var viewFactory = ctx.Resolve<IViewFactory>();
                    // The status picker also receives the user as a factory rather than a fixed
                    // value.
                    var user = ctx.Resolve<Func<User>>();

                    return new QuoteStatusPickerViewDriver(view, parameter, user, viewFactory);
                })
                .As<ViewDriver<IQuotesStatusPickerView>>()
                .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IQuoteSendView>();
                var reportingService = ctx.Resolve<IReportingService>();
                var quoteService = ctx.Resolve<IQuoteService>();
                var param = paramz.TypedAs<QuoteSendParam>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                // Here the view is the last constructor argument, so the argument order must
                // follow this driver's signature.
                return new QuoteSendViewDriver(reportingService, quoteService, networkStatus, param, view);
            }).As<ViewDriver<IQuoteSendView>>().ExternallyOwned();

            builder
                .Register(ctx =>
                {
                    var view = ctx.Resolve<IQuoteMainView>();
                    var quoteService = ctx.Resolve<IQuoteService>();
                    var viewFactory = ctx.Resolve<IViewFactory>();
                    var employeeService = ctx.Resolve<IEmployeeService>();

                    return new QuoteMainViewDriver(view, quoteService, viewFactory, employeeService);
                })
                .As<ViewDriver<IQuoteMainView>>()
                .ExternallyOwned();

            builder
                .Register((ctx, paramz) =>
                {
                    // The QuoteAddEditViewParam carries the quote to edit; the main list passes a
                    // newly reset one for creation.
                    var param = paramz.TypedAs<QuoteAddEditViewParam>();
                    var view = ctx.Resolve<IQuoteAddEditView>();
                    var quoteService = ctx.Resolve<IQuoteService>();
                    var viewFactory = ctx.Resolve<IViewFactory>();
                    var pickerHelper = ctx.Resolve<IPickerHelper>();
                    var synchronizer = ctx.Resolve<ISynchronizer>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    var networkStatus = ctx.Resolve<INetworkStatus>();
                    return new QuoteAddEditViewDriver(view, param, quoteService, viewFactory, pickerHelper, synchronizer, reportingService, networkStatus);
                })
                 .As<ViewDriver<IQuoteAddEditView>>()
                .ExternallyOwned();

            //line item
            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IQuoteLineItemAddEditView>();
                    var param = paramz.TypedAs<QuoteLineItemAddEditViewParam>();
                    // The line item driver needs only its view and its parameter.
                    return new QuoteLineItemAddEditViewDriver(view, param);
                })
                .As<ViewDriver<IQuoteLineItemAddEditView>>()
                .ExternallyOwned();

            // The invoice search picker is registered here as well, exposed as the invoice picker
            // base type, with InvoiceSearchViewParams supplied at resolve time.
            builder
                .Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<IInvoicePickerView>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    var networkStatus = ctx.Resolve<INetworkStatus>();
                    var param = paramz.TypedAs<InvoiceSearchViewParams>();
                    var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                    return new InvoiceSearchIndexViewDriver(view, param, reportingService, networkStatus, pushObjectEventNotification);
                })
                .As<PickerViewDriverBase<IInvoicePickerView, InvoicePickerItem>>()
                .ExternallyOwned();
        }
    }
}
