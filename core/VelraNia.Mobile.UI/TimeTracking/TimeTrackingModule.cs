/*
 * Registers Autofac factories for the time-tracking screens' view drivers, one per view interface.
 * Each factory receives the component context and the parameters passed at resolve time: drivers
 * that need screen-specific input take a typed params object from those parameters, and every
 * other argument is resolved from the container. Each driver is exposed only as ViewDriver<TView>
 * and marked ExternallyOwned, so the container never disposes it and the code that resolves it
 * controls its lifetime. Drivers given Func<User> resolve the user each time they invoke it, not
 * once at construction.
 */
using System;
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.TimeTracking.ClockIn;
using VelraNia.Mobile.UI.TimeTracking.ClockIn.Views;
using VelraNia.Mobile.UI.TimeTracking.Help;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public class TimeTrackingModule : AutoRegisterModule
    {
	    protected override void Load(ContainerBuilder builder)
		{
		    // TypedAs picks the single PermissionDetailsParams from the resolve call's parameters
		    // and throws if none, or more than one, was supplied, so this driver cannot be
		    // resolved without one.
		    builder.Register((ctx, paramz) =>
                new PermissionDetailsViewDriver(
                    ctx.Resolve<IPermissionDetailsView>(),
                    paramz.TypedAs<PermissionDetailsParams>(),
                    ctx.Resolve<Services.Permissions.IPermissionService>(),
                    ctx.Resolve<Services.DataPersistence.IKeyValueStore>(),
                    ctx.Resolve<Services.Reminders.IReminderDefaults>(),
                    ctx.Resolve<Services.Employees.IEmployeeService>(),
                    ctx.Resolve<Interfaces.INotificationRegistry>(),
                    ctx.Resolve<Interfaces.ISynchronizer>(),
                    ctx.Resolve<Func<Domain.Authentication.User>>()))
                .As<ViewDriver<IPermissionDetailsView>>()
                .ExternallyOwned();

		    // Arguments follow the ClockInViewDriver constructor's order, with the params object
		    // first here, unlike the permission driver; when changing a constructor, adjust the
		    // matching lambda.
		    builder.Register((ctx, paramz) =>
			        new ClockInViewDriver(
						paramz.TypedAs<ClockInViewParams>(),
				        ctx.Resolve<Func<Domain.Authentication.User>>(),
				        ctx.Resolve<Services.Native.ILocationService>(),
				        ctx.Resolve<Services.DataPersistence.IKeyValueStore>(),
				        ctx.Resolve<IClockInView>(),
				        ctx.Resolve<VelraNia.Mobile.TimeTracking.ITimeClock>(),
				        ctx.Resolve<Services.ClockEvents.IClockEventService>(),
				        ctx.Resolve<IReportingService>()))
		        .As<ViewDriver<IClockInView>>()
		        .ExternallyOwned();

		    // Needs a NotesParams at resolve time, like the other drivers that call TypedAs.
		    builder.Register((ctx, paramz) =>
			        new NotesViewDriver(
						ctx.Resolve<INotesView>(),
						paramz.TypedAs<NotesParams>(),
						ctx.Resolve<IReportingService>(),
						ctx.Resolve<VelraNia.Mobile.TimeTracking.ITimeClock>(),
						ctx.Resolve<Func<Domain.Authentication.User>>()))
		        .As<ViewDriver<INotesView>>()
		        .ExternallyOwned();

		    // Takes no resolve-time parameters, so any supplied are ignored; every dependency
		    // comes from the container.
		    builder.Register((ctx, paramz) =>
			        new TimeContainerViewDriver(
						ctx.Resolve<ITimeContainerView>(),
						ctx.Resolve<VelraNia.Mobile.TimeTracking.ITimeClock>(),
						ctx.Resolve<Func<Domain.Authentication.User>>(),
						ctx.Resolve<IReportingService>(),
				        ctx.Resolve<Services.Native.ILocationService>(),
				        ctx.Resolve<Services.Jobs.IJobService>(),
				        ctx.Resolve<Services.Tasks.ITaskService>(),
				        ctx.Resolve<Interfaces.ISynchronizer>(),
				        ctx.Resolve<Helpers.IPickerHelper>(),
				        ctx.Resolve<Services.Native.INetworkMonitor>(),
                        ctx.Resolve<Helpers.IAttestationHelper>(),
                        ctx.Resolve<Services.IRecentActivityService>(),
                        ctx.Resolve<Services.TimeOff.IAnnouncementService>()))
		        .As<ViewDriver<ITimeContainerView>>()
		        .ExternallyOwned();
			
		    #region Driver Registration

		    // Built only from the caller's NetworkLocationOffViewParams and its view.
		    builder
			    .Register((ctx, paramz) => 
					new NetworkLocationOffViewDriver(
			            paramz.TypedAs<NetworkLocationOffViewParams>(),
					    ctx.Resolve<INetworkLocationOffView>()))
			    .As<ViewDriver<INetworkLocationOffView>>()
			    .ExternallyOwned();

		    // Resolving this driver also requires TimeClockViewParams; the remaining ten arguments
		    // are container services.
		    builder.Register((ctx, paramz) => new TimeClockViewDriver(
					    paramz.TypedAs<TimeClockViewParams>(),
					    ctx.Resolve<ITimeClockView>(),
					    ctx.Resolve<VelraNia.Mobile.TimeTracking.ITimeClock>(),
					    ctx.Resolve<Func<Domain.Authentication.User>>(),
				        ctx.Resolve<Services.Attachments.IAttachmentServiceV2>(),
					    ctx.Resolve<IReportingService>(),
					    ctx.Resolve<Helpers.IAttachmentsHelper>(),
					    ctx.Resolve<Interfaces.INetworkStatus>(),
						ctx.Resolve<Services.Native.ILocationService>(),
					    ctx.Resolve<Helpers.IAttestationHelper>(),
                        ctx.Resolve<Services.ICommentService>()
				    ))
				    .As<ViewDriver<ITimeClockView>>()
			        .ExternallyOwned();

			builder.Register((ctx, paramz) => new AnnouncementViewDriver(
                    ctx.Resolve<IAnnouncementView>(),
                    ctx.Resolve<VelraNia.Mobile.Services.TimeOff.IAnnouncementService>()))
                .As<ViewDriver<IAnnouncementView>>()
                .ExternallyOwned();

            // The help driver and the one below take only their view, so they need nothing beyond
            // a registered view implementation.
            builder.Register((ctx, paramz) => new HelpViewDriver(ctx.Resolve<IHelpView>()))
                .As<ViewDriver<IHelpView>>()
                .ExternallyOwned();

            builder.Register((ctx, paramz) => new HIMLTViewDriver(ctx.Resolve<IHIMLTView>()))
                .As<ViewDriver<IHIMLTView>>()
                .ExternallyOwned();

            // Shares the clock event service, the user accessor and the time clock with the
            // clock-in driver, so both screens read the same resolved services.
            builder.Register((ctx, paramz) => new TimelineViewDriver(
                    ctx.Resolve<ITimelineView>(),
                    ctx.Resolve<VelraNia.Mobile.Services.ClockEvents.IClockEventService>(),
                    ctx.Resolve<Func<Domain.Authentication.User>>(),
                    ctx.Resolve<VelraNia.Mobile.TimeTracking.ITimeClock>()))
                .As<ViewDriver<ITimelineView>>()
                .ExternallyOwned();

		    #endregion
		}
	}
}
