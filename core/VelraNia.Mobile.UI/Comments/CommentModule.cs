/*
 * Registers the comment and communication screens with an Autofac container: the communication
 * index, comment list, comment attachment list, add/edit comment, mention list and mention
 * details. Each registration creates a new view driver from a view and services resolved on that
 * call, plus screen data that the caller supplies as a typed parameter when resolving. Drivers are
 * externally owned, so the code that resolves them must dispose them. The communication index
 * registration also reads permission flags from the employee service and combines them with the
 * parameters into a view model before it creates the driver.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI.Comments;
using System;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using Domain = VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.UI.Comments
{
    public class CommentModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register((ctx, entityParams) =>
             {
                 var view = ctx.Resolve<ICommunicationIndexView>();
                 // The caller must pass a single Tuple<EntityParamsCollection, object>. The tuple
                 // is split into the entity parameter collection and an association type object,
                 // and that object is handed to the driver unchanged.
                 var (entities, associationType) = entityParams.TypedAs<Tuple<EntityParamsCollection, object>>();
                 var viewFactory = ctx.Resolve<IViewFactory>();
                 var pickerHelper = ctx.Resolve<IPickerHelper>();
                 var commentParams = entities.CommentEntityParams;
                 var employeeService = ctx.Resolve<IEmployeeService>();
                 // Permissions may be null. With the null-conditional access and the ?? fallback,
                 // missing permissions give false, so the screen denies customer editing and quote
                 // viewing.
                 var canEditCustomer = employeeService.Permissions?.EditCustomers ?? false;
                 var canViewQuotes = employeeService.Permissions?.ViewQuotes ?? false;
                 // This flag is a constant false. Unlike the two flags above, it does not read
                 // employee permissions.
                 var canViewInvoices = false;
                 // The comment association fields are taken apart from CommentEntityParams, while
                 // the job, contact, quote and invoice parameter objects are passed whole.
                 var viewModel = new CommunicationIndexViewsModel(viewFactory, commentParams.AssociationType, 
                                                                  commentParams.AssociationId, commentParams.AssociationGuid,
                                                                  commentParams.CommentId, commentParams.CustomerId, 
                                                                  canEditCustomer, pickerHelper, entities.JobEntityParams, entities.ContactEntityParams,
                                                                  entities.QuoteEntityParams, entities.InvoiceEntityParams, 
                                                                  canViewQuotes, canViewInvoices);
                 var networkStatus = ctx.Resolve<INetworkStatus>();
                 var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
                 var commentService = ctx.Resolve<ICommentService>();
                 // A Func<User> is resolved instead of a User so the driver can get the active
                 // user each time it needs one, rather than keeping the user it had at
                 // construction.
                 var activeUserFactory = ctx.Resolve<Func<Domain.Authentication.User>>();
                 var reportingService = ctx.Resolve<IReportingService>();
                 var communicationTabService = ctx.Resolve<ICommunicationTabService>();
                 var jobService = ctx.Resolve<IJobService>();
                 var customerService = ctx.Resolve<ICustomerService>();
                 return new CommunicationIndexViewDriver(view, viewModel, associationType,
                                                         networkStatus, attachmentService,
                                                         commentService,
                                                         viewFactory, activeUserFactory,
                                                         reportingService,
                                                         communicationTabService,
                                                         jobService,
                                                         customerService);
             }).As<ViewDriver<ICommunicationIndexView>>()
               .ExternallyOwned();

            builder.Register((ctx, entityParams) =>
             {
                 var view = ctx.Resolve<ICommentIndexView>();
                 var commentService = ctx.Resolve<ICommentService>();
                 var employeeService = ctx.Resolve<IEmployeeService>();
                 var viewFactory = ctx.Resolve<IViewFactory>();
                 // A CommentEntityParams instance must be supplied at resolve time; without it,
                 // the TypedAs call fails.
                 var p = entityParams.TypedAs<CommentEntityParams>();
                 var activeUserFactory = ctx.Resolve<Func<Domain.Authentication.User>>();
                 var keyValueStore = ctx.Resolve<IKeyValueStore>();
                 var domainMapper = ctx.Resolve<IDomainMapper<Domain.Attachment, AttachmentModel>>();
                 var communicationTabService = ctx.Resolve<ICommunicationTabService>();
                 return new CommentIndexViewDriver(view, p, commentService, employeeService, viewFactory, activeUserFactory, keyValueStore, communicationTabService, domainMapper);
             }).As<ViewDriver<ICommentIndexView>>()
               .ExternallyOwned();

            builder.Register((ctx, entityParams) =>
            {
                var view = ctx.Resolve<ICommentAttachmentIndexView>();
                var commentService = ctx.Resolve<ICommentService>();
                var commentParams = entityParams.TypedAs<CommentEntityParams>();
                var jobService = ctx.Resolve<IJobService>();
                var activeUserFactory = ctx.Resolve<Func<Domain.Authentication.User>>();
                var employeeService = ctx.Resolve<IEmployeeService>();
                var domainMapper = ctx.Resolve<IDomainMapper<Domain.Attachment, AttachmentModel>>();

                // The job service is kept only when comments belong to a job. For any other
                // association type, the driver receives null and must work without it.
                if (!commentParams.AssociationType.Equals(CommentAssociationType.Job))
                {
                    jobService = null;
                }

                // The attachment list and AttachmentDeleted values come straight from the
                // parameters, not from the comment service.
                return new CommentAttachmentIndexViewDriver(view, commentParams.AssociationType, commentParams.AssociationId, commentParams.AssociationGuid, commentService, jobService, activeUserFactory, employeeService, domainMapper, commentParams.AttachmentList, commentParams.AttachmentDeleted);
            }).As<ViewDriver<ICommentAttachmentIndexView>>()
               .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var commentViewAddEdit = ctx.Resolve<IAddEditCommentView>();
                var commentService = ctx.Resolve<ICommentService>();
                var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
                var reportingService = ctx.Resolve<IReportingService>();
                var activeUserFactory = ctx.Resolve<Func<Domain.Authentication.User>>();
                var employeeService = ctx.Resolve<IEmployeeService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                // Constructor arguments are positional, so their order in this call matters, not
                // the order in which the services were resolved above. For example,
                // reportingService is resolved before activeUserFactory but passed last.
                return new AddEditCommentViewDriver(paramz.TypedAs<AddEditCommentParams>(),
                                                    commentViewAddEdit, commentService,
                                                    attachmentService,  activeUserFactory, employeeService, networkStatus, reportingService);
            }).As<ViewDriver<IAddEditCommentView>>()
               .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IMentionListView>();
                // The mention list needs the employee, job and quote services along with the
                // supplied MentionListParam.
                var param = paramz.TypedAs<MentionListParam>();
                var employeeService = ctx.Resolve<IEmployeeService>();
                var jobService = ctx.Resolve<IJobService>();
                var quoteService = ctx.Resolve<IQuoteService>();
                return new MentionListViewDriver(param, view, employeeService, jobService, quoteService);
            }).As<ViewDriver<IMentionListView>>()
                .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IMentionDetailsView>();
                // The mention details driver depends only on its view and the MentionDetailsParam
                // supplied at resolve time.
                return new MentionDetailsViewDriver(paramz.TypedAs<MentionDetailsParam>(), view);
            }).As<ViewDriver<IMentionDetailsView>>()
                .ExternallyOwned();
        }
    }
}
