/*
 * Registers Autofac factories for clock-event data access and for IClockEventService, each
 * resolving its dependencies from the container when it is built. ClockEventDataAccess combines
 * access for breaks, locations, attachments, face attachments, time changes, exceptions,
 * attestation responses, jobs and task codes. The break, attachment and face-attachment accessors
 * are registered here as well, and ClockEventService in turn receives the combined ClockEvent
 * accessor.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;

namespace VelraNia.Mobile.Core.ClockEvents
{
    public class ClockEventModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is given for these registrations, so Autofac's default applies and each
            // resolution builds a new instance.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var clockEventBreakDA = ctx.Resolve<IDataAccess<ClockEventBreak>>();
                var clockEventLocationDA = ctx.Resolve<IDataAccess<ClockEventLocation>>();
                var clockEventAttachmentDA = ctx.Resolve<IDataAccess<ClockEventAttachment>>();
                var clockEventFaceAttachmentDA = ctx.Resolve<IDataAccess<ClockEventFaceAttachment>>();
                var clockEventTimeChangeDA = ctx.Resolve<IDataAccess<ClockEventTimeChange>>();
                var clockExceptionDA = ctx.Resolve<IDataAccess<ClockException>>();
                var attestationResponseDA = ctx.Resolve<IDataAccess<Response>>();
                var jobDA = ctx.Resolve<IDataAccess<Job>>();
                var taskCodeDA = ctx.Resolve<IDataAccess<TaskCode>>();

                return new ClockEventDataAccess(db, clockEventBreakDA, clockEventLocationDA, clockEventAttachmentDA, clockEventFaceAttachmentDA,
                    clockEventTimeChangeDA, clockExceptionDA, attestationResponseDA, jobDA, taskCodeDA);
            }).As<IDataAccess<ClockEvent>>();
            builder.Register(ctx =>
            {
                return new ClockEventBreakDataAccess(ctx.Resolve<IVelraNiaDatabase>());
            }).As<IDataAccess<ClockEventBreak>>();
            // The attachment accessor and the face-attachment accessor below both wrap the same
            // generic Attachment data access.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var attachmentDa = ctx.Resolve<IDataAccess<Attachment>>();

                return new ClockEventAttachmentDataAccess(db, attachmentDa);
            }).As<IDataAccess<ClockEventAttachment>>();
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var attachmentDa = ctx.Resolve<IDataAccess<Attachment>>();

                return new ClockEventFaceAttachmentDataAccess(db, attachmentDa);
            }).As<IDataAccess<ClockEventFaceAttachment>>();
            // The service depends on the ClockEvent data access registered first in this method.
            builder.Register(ctx =>
            {
                var clockEventDA = ctx.Resolve<IDataAccess<ClockEvent>>();
                var clockEventRecordDA = ctx.Resolve<IDataAccess<ClockEventRecord>>();
                var locationService = ctx.Resolve<ILocationService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var clockEventApi = ctx.Resolve<IClockEventApi>();
                var timeClock = ctx.Resolve<ITimeClock>();
                var logger = ctx.Resolve<ILogger>();
                var reportingService = ctx.Resolve<IReportingService>();
                // Autofac provides Func<User> implicitly, so the service can resolve the current
                // user each time it calls the delegate instead of once at construction.
                var lazyCurrentUser = ctx.Resolve<Func<global::VelraNia.Mobile.Domain.Authentication.User>>();

                return new ClockEventService(clockEventDA, clockEventRecordDA, locationService, networkStatus, clockEventApi,
                    timeClock, logger, reportingService, lazyCurrentUser);
            }).As<IClockEventService>();
        }
    }
}
