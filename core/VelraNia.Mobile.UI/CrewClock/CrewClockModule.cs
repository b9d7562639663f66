/*
 * Registers Autofac factories for the crew clock index and confirm view drivers. Each factory
 * resolves the view and its services from the resolving context and calls the driver constructor
 * directly. The confirm factory also takes a CrewClockConfirmParams supplied when the driver is
 * resolved. Both drivers are exposed only as their ViewDriver<T> type and marked externally owned,
 * so the container never disposes them and the code that resolves a driver controls its lifetime.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Jobs;
using VelraNia.Mobile.UI.TimeTracking;
using System.Runtime.CompilerServices;

namespace VelraNia.Mobile.UI.CrewClock
{
    public class CrewClockModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The index driver needs no resolve-time parameter, so paramz goes unused here, and a
            // new driver is built on each resolve.
            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<ICrewClockIndexView>();
                var synchronizer = ctx.Resolve<ISynchronizer>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var reportingService = ctx.Resolve<IReportingService>();
                var clock = ctx.Resolve<ITimeClock>();
                var emplService = ctx.Resolve<IEmployeeService>();
                var pickerHelper = ctx.Resolve<IPickerHelper>();
                var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                return new CrewClockIndexViewDriver(view, synchronizer, networkStatus, reportingService, clock, emplService,pickerHelper, pushObjectEventNotification);
            }).As<ViewDriver<ICrewClockIndexView>>().ExternallyOwned();

           

             // The confirm driver gets the attachment mapper and crew history data access in
             // addition to the services the index driver uses.
             builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<ICrewClockConfirmView>();
                var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var reportingService = ctx.Resolve<IReportingService>();
                var domainMapper = ctx.Resolve<IDomainMapper<Domain.Attachment, AttachmentModel>>();
                var clock = ctx.Resolve<ITimeClock>();
                var emplService = ctx.Resolve<IEmployeeService>();
                var crewHistoryService = ctx.Resolve<IDataAccess<CrewHistory>>();
                // TypedAs picks the parameter by its type, so whoever resolves this driver must
                // pass a CrewClockConfirmParams.
                var param = paramz.TypedAs<CrewClockConfirmParams>();
                return new CrewClockConfirmViewDriver(view, attachmentService,  networkStatus, reportingService, clock,emplService, domainMapper, crewHistoryService, param);
            }).As<ViewDriver<ICrewClockConfirmView>>().ExternallyOwned();
        }
    }
}
