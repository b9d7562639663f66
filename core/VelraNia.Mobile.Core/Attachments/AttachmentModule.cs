/*
 * Registers the attachment mappers, the storage manager and the attachment service with Autofac.
 * The three mappers are registered without a lifetime, so Autofac builds a new one on each
 * resolve. The storage manager and the attachment service are single instances, so every consumer
 * shares one upload flag and one completion stream. The service's factory resolves its ten
 * dependencies, including the creation-result mapper registered above.
 */
using System;
using Autofac;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.Attachments
{
    public class AttachmentModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx =>
            {
                // Resolving a Func of User lets the mapper read the current user at mapping time
                // rather than once at construction.
                var userFactory = ctx.Resolve<Func<Domain.Authentication.User>>();

                return new AttachmentMobileModelDomainMapper(userFactory);
            }).As<IDomainMapper<Domain.Attachment, AttachmentModel>>();

            builder.Register(ctx =>
            {
                return new AttachmentCommonModelDomainMapper();
            }).As<IDomainMapper<Domain.Attachment, Models.AttachmentModel>>();

            builder.Register(ctx =>
            {
                return new AttachmentCreationResultDomainMapper();
            }).As<IDomainMapper<Domain.Attachment, Storage.AttachmentCreationResult>>();

            // The blob service and the storage data access each resolve IStorageApi separately;
            // both are wrapped in one shared manager.
            builder.Register(ctx => new Storage.StorageManager(new BlobService(ctx.Resolve<WebApi.IStorageApi>()), new StorageDataAccess(ctx.Resolve<WebApi.IStorageApi>())))
                   .As<Storage.IStorageManager>()
                   .SingleInstance();

            builder.Register(ctx =>
            {
                var attachmentCreationResultDataAccess = ctx.Resolve<Services.DataPersistence.IDataAccess<Domain.Attachment>>();
                var clockEventAttachmentDataAccess = ctx.Resolve<Services.DataPersistence.IDataAccess<Domain.ClockEventAttachment>>();
                var storageUtils = ctx.Resolve<Storage.IStorageUtils>();
                var fileSelector = ctx.Resolve<FileResolution.IFileSelector>();
                var storageManager = ctx.Resolve<Storage.IStorageManager>();
                var networkMonitor = ctx.Resolve<Services.Native.INetworkMonitor>();
                var reportingService = ctx.Resolve<IReportingService>();
                var storageApi = ctx.Resolve<WebApi.IStorageApi>();
                // This must be the AttachmentCreationResult mapper, because the service maps
                // upload results, not display models.
                var attachmentDomainMapper = ctx.Resolve<Services.Mapping.IDomainMapper<Domain.Attachment, Storage.AttachmentCreationResult>>();
                var localizedStrings = ctx.Resolve<Services.ILocalizedStrings>();
                return new AttachmentServiceV2(attachmentCreationResultDataAccess, clockEventAttachmentDataAccess, storageUtils, fileSelector, storageManager, networkMonitor,
                    reportingService, storageApi, attachmentDomainMapper, localizedStrings);
            }).As<Services.Attachments.IAttachmentServiceV2>().SingleInstance();
        }
    }
}
