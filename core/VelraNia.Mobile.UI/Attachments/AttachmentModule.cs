/*
 * Registers the attachment helper and the two attachment screen drivers with Autofac. Each one is
 * built by hand from services resolved out of the container. The index driver is built from an
 * Int32 parameter and the details driver from an AttachmentDetailsParams parameter, both supplied
 * at resolve time. Both drivers are ExternallyOwned, so the container never disposes them and
 * whoever resolves one owns its lifetime. The index driver is given the registered
 * IAttachmentsHelper rather than building its own.
 */
using System;
using Autofac;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;

namespace VelraNia.Mobile.UI.Attachments {
	public class AttachmentModule : AutoRegisterModule {
		protected override void Load(ContainerBuilder builder) {
			builder.Register(ctx => {
				// The user is resolved as a Func, so the helper reads the current user each time
				// it calls it instead of holding one user fixed at resolve time.
				var currentUser = ctx.Resolve<Func<Domain.Authentication.User>>();
				var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
				var attachmentMapper = ctx.Resolve<IDomainMapper<Domain.Attachment, AttachmentModel>>();
				var reportingService = ctx.Resolve<IReportingService>();

				return new AttachmentsHelper(currentUser, attachmentService, attachmentMapper, reportingService);
			}).As<IAttachmentsHelper>();

			// Drivers
			builder.Register((ctx, paramz) => {
				// TypedAs finds the parameter by its type, so the caller must pass an Int32 typed
				// parameter, and resolving without one throws.
				var localClockEventId = paramz.TypedAs<Int32>();
				var view = ctx.Resolve<IAttachmentIndexView>();
				var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
				var currentUser = ctx.Resolve<Func<Domain.Authentication.User>>();
				var reportingService = ctx.Resolve<IReportingService>();
				var attachmentsHelper = ctx.Resolve<IAttachmentsHelper>();
				var timeClock = ctx.Resolve<ITimeClock>();
				var networkStatus = ctx.Resolve<Interfaces.INetworkStatus>();

				return new AttachmentIndexViewDriver(localClockEventId, view, attachmentService, currentUser, timeClock, reportingService, attachmentsHelper, networkStatus);
			}).As<Mobile.Drivers.ViewDriver<IAttachmentIndexView>>().ExternallyOwned();

			// Drivers
			builder.Register((ctx, paramz) => {
				var attachmentDetailsParams = paramz.TypedAs<AttachmentDetailsParams>();
				var view = ctx.Resolve<IAttachmentDetailsView>();
				var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
				var timeClock = ctx.Resolve<ITimeClock>();
				var currentUser = ctx.Resolve<Func<Domain.Authentication.User>>();
				var commentService = ctx.Resolve<VelraNia.Mobile.Services.ICommentService>();
				var attachmentMapper = ctx.Resolve<IDomainMapper<Domain.Attachment, AttachmentModel>>();
				var reportingService = ctx.Resolve<IReportingService>();

				return new AttachmentDetailsViewDriver(attachmentDetailsParams, view, attachmentService, timeClock, currentUser, commentService, attachmentMapper, reportingService);
			}).As<Mobile.Drivers.ViewDriver<IAttachmentDetailsView>>().ExternallyOwned();
		}
	}
}
