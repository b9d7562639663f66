/*
 * Autofac module that registers three Android-side handlers, each built from services resolved out
 * of the container.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using Serilog;

namespace VelraNia.Mobile.Droid.Handlers
{
	class AndroidHandlerModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// AutoActivate builds the handler when the container is built, so its constructor
			// subscriptions start even though nothing resolves it. SingleInstance keeps one
			// instance and one set of subscriptions.
			builder.Register(ctx => 
					{
						var timeClock = ctx.Resolve<ITimeClock>();
						var employeeService = ctx.Resolve<IEmployeeService>();
	                    var reporting = ctx.Resolve<IReportingService>();
	                    var logger = ctx.Resolve<ILogger>();
	                    var settingsService = ctx.Resolve<ISettingsService>();
                        var messenger = ctx.Resolve<ApplicationMessageDispatcher>();
	                    
						return new ActiveClockNotificationHandler(timeClock, employeeService, reporting, logger, settingsService, messenger);
					})
				.AutoActivate()
				.SingleInstance();
			
			// SyncHandler takes the Configuration so it can decide whether to watch the current
			// user at all.
			builder.Register(ctx => 
					{
						var employeeService = ctx.Resolve<IEmployeeService>();
                        var config = ctx.Resolve<Configuration>();
                        
						return new SyncHandler(employeeService, config);
					})
				.AutoActivate()
				.SingleInstance();

			// Same pattern: ForcedClockOutHandler is created eagerly as a single shared instance.
			builder.Register(ctx => 
					{
                        var messenger = ctx.Resolve<ApplicationMessageDispatcher>();
						var reporting = ctx.Resolve<IReportingService>();
						var networkMonitor = ctx.Resolve<INetworkMonitor>();
                        
                        return new ForcedClockOutHandler(messenger, reporting, networkMonitor);
					})
				.AutoActivate()
				.SingleInstance();
		}
	}
}
