/*
 * Registers the UI helper classes with the Autofac container. Each helper is built by a factory
 * lambda that resolves its dependencies from the container when the helper is requested. JobHelper
 * is exposed as IJobHelper, PickerHelper as IPickerHelper and CultureHelper as ICultureHelper.
 * PickerHelper depends on IJobHelper, so it receives whatever the JobHelper registration produces.
 * No lifetime is set, so Autofac's default of a new instance per resolve applies.
 */
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI.Attestation;
using Xamarin.Essentials;
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Pickers;
using System;
using VelraNia.Mobile.Core;

namespace VelraNia.Mobile.UI.Helpers
{
    public class HelperModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // This lambda also receives the resolve parameters, but it does not use them.
            builder.Register<JobHelper>((ctx, paramz) =>
            {
                var jobService = ctx.Resolve<IJobService>();
                var taskService = ctx.Resolve<ITaskService>();
                // A Func<User> is resolved instead of a User, so the helper can read the current
                // user each time it needs one.
                var getUser = ctx.Resolve<Func<User>>();
                var settingsService = ctx.Resolve<ISettingsService>();
                var locationService = ctx.Resolve<ILocationService>();
                return new JobHelper(jobService,taskService, getUser, settingsService, locationService);
            }).As<IJobHelper>();

            builder.Register<PickerHelper>(ctx =>
            {
			    var jobDataAccess = ctx.Resolve<IDataAccess<Job>>();
                var customerService = ctx.Resolve<ICustomerService>();
                var jobService = ctx.Resolve<IJobService>();
                var jobHelper = ctx.Resolve<IJobHelper>();
                var taskService = ctx.Resolve<ITaskService>();
                var recentActivityService = ctx.Resolve<IRecentActivityService>();
                var settingsService = ctx.Resolve<ISettingsService>();
                var getUser = ctx.Resolve<Func<User>>();
                var reporting = ctx.Resolve<IReportingService>();
                var employeeService = ctx.Resolve<IEmployeeService>();
                var quoteService = ctx.Resolve<IQuoteService>();
                var invoiceService = ctx.Resolve<IInvoiceService>();
                // Arguments are positional. Here reporting and getUser come after settingsService,
                // so this order must match the PickerHelper constructor.
                return new PickerHelper(jobDataAccess, customerService, jobService, jobHelper, taskService, recentActivityService, settingsService,
                                        reporting, getUser, employeeService, quoteService, invoiceService);
            }).As<IPickerHelper>();
            
            // CultureHelper needs only the settings service, which it uses to read the saved
            // culture.
            builder.Register<CultureHelper>(ctx => new CultureHelper(ctx.Resolve<ISettingsService>()))
                   .As<ICultureHelper>();
        }
       
    }
}
