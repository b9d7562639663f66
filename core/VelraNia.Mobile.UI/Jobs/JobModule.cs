/*
 * Registers five job-related view drivers with Autofac: job search, job picker, job details, job
 * add and geofence info. Each registration is a lambda that calls the constructor directly and
 * resolves services from the container. All but the geofence driver also take a caller-supplied
 * parameter object through TypedAs, which fails when no parameter of that type is passed. All are
 * marked ExternallyOwned, so Autofac does not dispose them and the code that resolves a driver
 * owns its lifetime.
 */
using System;
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobAdd;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.UI.Jobs
{
    public class JobModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Arguments here are positional, so their order must match the
            // JobSearchIndexViewDriver constructor; the larger registrations below use named
            // arguments instead.
            builder.Register((ctx, paramz) => new JobSearchIndexViewDriver(
                 ctx.Resolve<IJobSearchIndexView>(),
                 ctx.Resolve<IReportingService>(),
                 paramz.TypedAs<JobSearchViewParams>(),
                 ctx.Resolve<INetworkStatus>(),
                 ctx.Resolve<IPushObjectEventNotification>()
             )).As<PickerViewDriverBase<IJobSearchIndexView, JobPickerItem>>().ExternallyOwned();

            // Also positional, so reordering these arguments changes which constructor parameter
            // receives each service.
            builder.Register((ctx, paramz) => new JobPickerViewDriver(
                 ctx.Resolve<IJobPickerView>(),
                 ctx.Resolve<IReportingService>(),
                 ctx.Resolve<INetworkStatus>(),
                 ctx.Resolve<IEmployeeService>(),
                 paramz.TypedAs<JobPickerParams>(),
                 ctx.Resolve<IPushObjectEventNotification>()
             )).As<PickerViewDriverBase<IJobPickerView, JobPickerItem>>().ExternallyOwned();

            // The details driver takes the most dependencies, and named arguments tie each
            // resolved service to its parameter regardless of order. The user is passed as a Func
            // delegate rather than a User value, so the driver obtains the user by calling it
            // instead of receiving one fixed when it is built.
            builder.Register((ctx, paramz)
                    => new JobDetailsIndexViewDriver(
                    view: ctx.Resolve<IJobDetailsIndexView>(),
                    viewParams: paramz.TypedAs<JobDetailsViewParams>(),
                    reporting: ctx.Resolve<IReportingService>(),
                    navigationService: ctx.Resolve<INavigationService>(),
                    getUser: ctx.Resolve<Func<Domain.Authentication.User>>(),

                    timeClock: ctx.Resolve<ITimeClock>(),

                    pickerHelper: ctx.Resolve<IPickerHelper>(),
                    locationService: ctx.Resolve<ILocationService>(),
                    jobService: ctx.Resolve<IJobService>(),
                    geocoder: ctx.Resolve<IGeocoder>(),
                    employeeService: ctx.Resolve<IEmployeeService>(),
                    commentService: ctx.Resolve<ICommentService>(),
                    networkStatus: ctx.Resolve<INetworkStatus>(),
                    attachmentService: ctx.Resolve<IAttachmentServiceV2>(),
                    communicationTabService: ctx.Resolve<ICommunicationTabService>(),
                    customerService: ctx.Resolve<ICustomerService>(),
                    synchronizer: ctx.Resolve<ISynchronizer>(),
                    viewFactory: ctx.Resolve<IViewFactory>(),
                    pushObjectEventObservable: ctx.Resolve<IPushObjectEventNotification>()
                )).As<ViewDriver<IJobDetailsIndexView>>().ExternallyOwned();

            // Each resolution runs this lambda again, giving the add driver the caller's
            // JobTaskAddViewParam and a domain mapper between Domain.Job and JobModel.
            builder.Register((ctx, paramz) => new JobAddViewDriver(
                view: ctx.Resolve<IJobAddView>(),
                jobApi: ctx.Resolve<IJobApi>(),
                jobService: ctx.Resolve<IJobService>(),
                pickerHelper: ctx.Resolve<IPickerHelper>(),
                synchronizer: ctx.Resolve<ISynchronizer>(),
                customerService: ctx.Resolve<ICustomerService>(),
                reporting: ctx.Resolve<IReportingService>(),
                recentActivityService: ctx.Resolve<IRecentActivityService>(),
                viewParams: paramz.TypedAs<JobTaskAddViewParam>(),
                user: ctx.Resolve<Func<Domain.Authentication.User>>(),
                employeeService: ctx.Resolve<IEmployeeService>(),
                quoteService: ctx.Resolve<IQuoteService>(),
                jobDomainMapper: ctx.Resolve<IDomainMapper<Domain.Job, Mobile.Models.JobModel>>())).As<ViewDriver<IJobAddView>>().ExternallyOwned();

            // This overload takes no parameter list, so the geofence driver needs nothing from the
            // caller beyond the view the container provides.
            builder.Register(ctx => new GeofenceInfoViewDriver(
                view: ctx.Resolve<IGeofenceInfoView>())
            ).As<ViewDriver<IGeofenceInfoView>>().ExternallyOwned();
        }
    }
}
