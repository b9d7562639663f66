/*
 * Autofac module that wires up the comment feature: the three mappers, the comment and
 * comment-attachment data access, the comment service and the communication tab service. Each
 * registration builds its object by hand in a lambda. Constructor arguments are resolved from the
 * container only when the service is requested, so the order of registrations does not matter.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;

namespace VelraNia.Mobile.Core.Comments
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class CommentModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The comment mapper needs the attachment mapper registered on the next line, which in
            // turn needs the general attachment mapper. With no lifetime given, Autofac builds a
            // new mapper on every resolve.
            builder.Register(ctx => new CommentDomainMapper(ctx.Resolve<IDomainMapper<CommentAttachment, CommentAttachmentModel>>())).As<IDomainMapper<Comment, CommentModel>>();
            builder.Register(ctx => new CommentAttachmentDomainMapper(ctx.Resolve<IDomainMapper<Attachment, AttachmentModel>>())).As<IDomainMapper<CommentAttachment, CommentAttachmentModel>>();
            builder.Register(ctx => new CommentFollowerDomainMapper()).As<IDomainMapper<CommentFollower, CommentFollowerModel>>();

            builder.Register(ctx =>
                new CommentDataAccess(
                    ctx.Resolve<IVelraNiaDatabase>(),
                    ctx.Resolve<IDataAccess<CommentRecipient>>(),
                    ctx.Resolve<IDataAccess<CommentAttachment>>(),
                    ctx.Resolve<IDataAccess<Employee>>())).As<IDataAccess<Comment>>();

            builder.Register(ctx => new CommentAttachmentDataAccess(
                ctx.Resolve<IVelraNiaDatabase>(),
                ctx.Resolve<IDataAccess<Attachment>>())).As<IDataAccess<CommentAttachment>>();

            // Registered as a single shared instance, so every dependency passed here is resolved
            // once and held for the container's lifetime, including per-dependency ones such as
            // the mappers and data access. Func<User> is Autofac's factory delegate, which lets
            // the service fetch a User each time it calls it rather than fixing one at
            // construction.
            builder.Register(ctx => new CommentService(
                    ctx.Resolve<IDataAccess<Comment>>(),
                    ctx.Resolve<IDataAccess<CommentAttachment>>(),
                    ctx.Resolve<IDataAccess<CommentFollower>>(),
                    ctx.Resolve<ICommentWebApi>(),
                    ctx.Resolve<IDomainMapper<Comment, CommentModel>>(),
                    ctx.Resolve<IDomainMapper<CommentAttachment, CommentAttachmentModel>>(),
                    ctx.Resolve<IDomainMapper<CommentFollower, CommentFollowerModel>>(),
                    ctx.Resolve<IDataAccess<Attachment>>(),
                    ctx.Resolve<IKeyValueStore>(),
                    ctx.Resolve<INetworkStatus>(),
                    ctx.Resolve<IEmployeeService>(),
                    ctx.Resolve<IAttachmentServiceV2>(),
                    ctx.Resolve<ISyncSettingsService>(),
                    ctx.Resolve<Func<User>>(),
                    ctx.Resolve<IReportingService>(),
                    ctx.Resolve<ILogger>()))
                .As<ICommentService>()
                .SingleInstance();

            // Also a single shared instance, built with no dependencies.
            builder.Register(ctx => new CommunicationTabService()).As<ICommunicationTabService>().SingleInstance();
        }
    }
}
