/*
 * Registers an Autofac factory that builds the notification screen's view driver from the resolved
 * view and thirteen services, exposing it only as ViewDriver<INotificationView>. With no lifetime
 * set, each resolve builds a new driver, and ExternallyOwned keeps the container from disposing
 * it, so whoever resolves the driver owns its cleanup.
 */
using System;
using Autofac;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.Domain.Authentication;

namespace VelraNia.Mobile.UI.Notification
{
    public class NotificationModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every dependency is resolved inside the lambda, so a missing registration surfaces
            // when the driver is resolved, not when the module loads.
            builder.Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<INotificationView>();
                    var CommentService = ctx.Resolve<ICommentService>();
                    var jobService = ctx.Resolve<IJobService>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    // Resolved as a delegate, so the driver fetches the user each time it calls it
                    // instead of holding one fixed at construction.
                    var getUser = ctx.Resolve<Func<User>>();
                    var keyValueStore = ctx.Resolve<IKeyValueStore>();
                    var timeClock = ctx.Resolve<ITimeClock>();
                    var attestationHelper = ctx.Resolve<IAttestationHelper>();
                    var synchronizer = ctx.Resolve<ISynchronizer>();
                    var networkStatus = ctx.Resolve<INetworkStatus>();
                    var communicationTabService = ctx.Resolve<ICommunicationTabService>();
                    var customerService = ctx.Resolve<ICustomerService>();
                    var viewFactory = ctx.Resolve<IViewFactory>();
                    var quoteService = ctx.Resolve<IQuoteService>();

                    // Argument order follows the NotificationViewDriver constructor; a new
                    // dependency must be resolved above and inserted here in the same position.
                    return new NotificationViewDriver(view, CommentService, jobService, reportingService, getUser,
                      keyValueStore,
                                                      timeClock, attestationHelper, synchronizer, networkStatus,
                          communicationTabService, customerService, viewFactory, quoteService);
                })
                        .As<ViewDriver<INotificationView>>()
                        .ExternallyOwned();
        }
    }
}
