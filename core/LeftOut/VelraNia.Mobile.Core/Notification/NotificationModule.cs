/*
 * Registers two Autofac factories, one for the notification view driver and one for the email
 * settings view driver. Each factory resolves its collaborators from the component context and
 * passes them straight to the driver constructor. Each driver is exposed only as the generic
 * ViewDriver for its view interface. ExternallyOwned keeps the container from disposing the
 * drivers, so whoever resolves one owns its lifetime.
 */
using Autofac;
using VelraNia.Mobile.UI.Notification;
using System;

namespace VelraNia.Mobile.Core.Notification
{
    public class NotificationModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(
                    (ctx, paramz) => {
                        var view = ctx.Resolve<INotificationView>();
                        var commentService = ctx.Resolve<Services.ICommentService>();
                        var jobService = ctx.Resolve<Services.Jobs.IJobService>();
                        var reportingService = ctx.Resolve<ReportingService>();
                        // Resolved as a Func rather than a User, so the driver can ask for the
                        // user each time it needs one instead of keeping the one present when it
                        // was built.
                        var user = ctx.Resolve<Func<Domain.Authentication.User>>();
                        var keyValueStore = ctx.Resolve<Services.DataPersistence.IKeyValueStore>();
                        var timeClock = ctx.Resolve<TimeTracking.ITimeClock>();
                        var attestationHelper = ctx.Resolve<UI.Helpers.IAttestationHelper>();
                        var network = ctx.Resolve<Interfaces.INetworkStatus>();
                        var synchronizer = ctx.Resolve<Interfaces.ISynchronizer>();
                        var customerService = ctx.Resolve<Services.Customers.ICustomerService>();

                        // The constructor takes synchronizer before network, which is the reverse
                        // of the order they are resolved above; keep the arguments in constructor
                        // order when editing.
                        return new NotificationViewDriver(view, commentService, jobService, reportingService, user, keyValueStore, timeClock, attestationHelper, synchronizer, network, customerService);
                    })
                .As<Drivers.ViewDriver<INotificationView>>().ExternallyOwned();

            // This factory has no parameters argument, unlike the notification one, which receives
            // one but never uses it.
            builder.Register(
                    (ctx) => {
                        var view = ctx.Resolve<IEmailSettingsView>();
                        var employeeService = ctx.Resolve<Services.Employees.IEmployeeService>();
                        var network = ctx.Resolve<Interfaces.INetworkStatus>();
                        var reportingService = ctx.Resolve<ReportingService>();
                        var user = ctx.Resolve<Func<Domain.Authentication.User>>();

                        return new EmailSettingsViewDriver(view, employeeService, network, reportingService, user);
                    })
                .As<Drivers.ViewDriver<IEmailSettingsView>>().ExternallyOwned();
        }
    }
}
