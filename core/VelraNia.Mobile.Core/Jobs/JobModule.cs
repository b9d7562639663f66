/*
 * Registers the job feature's Autofac components: the address and stage mappers, the job mapper
 * built on them, the job and job-attachment data access, and the job service on top. Each
 * registration is a factory lambda that resolves its dependencies only when it is asked for, so
 * the order of the Register calls in Load does not matter; JobDataAccess, for example, resolves
 * the attachment access that is registered after it. No lifetime is set, so Autofac's default of a
 * new instance per dependency applies, and each resolve of IJobService builds a fresh chain of
 * mappers and data access objects.
 */
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using Domain = VelraNia.Mobile.Domain;
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core.Jobs
{
    public class JobModule : AutoRegisterModule
    {
        /// <summary>
        /// Autofac calls this when the module is added to a ContainerBuilder; it only adds
        /// registrations and resolves nothing itself.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Both of these mappers take no dependencies and are exposed only under their
            // IDomainMapper interfaces, so a request for the concrete classes will not resolve.
            builder.Register(ctx =>
                new JobAddressDomainMapper()).As<IDomainMapper<Domain.JobAddress, JobAddressModel>>();

            builder.Register(ctx =>
                new JobStageDomainMapper()).As<IDomainMapper<JobStage, JobStageModel>>();

            // The geofence mapper is not registered in this module and must already be in the
            // container, or resolving the job mapper throws.
            builder.Register(ctx =>
            {
                var jobAddressDomainMapper = ctx.Resolve<IDomainMapper<Domain.JobAddress, JobAddressModel>>();
                var jobStageDomainMapper = ctx.Resolve<IDomainMapper<JobStage, JobStageModel>>();
                var geofenceDomainMapper = ctx.Resolve<IDomainMapper<Domain.Geofence, GeofenceModel>>();
                return new JobDomainMapper(jobAddressDomainMapper, jobStageDomainMapper, geofenceDomainMapper);
            })
            .As<IDomainMapper<Domain.Job, JobModel>>();

            // JobDataAccess receives the database and eight per-entity data accesses, passed by
            // position in the order of its constructor's parameters.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var geofenceAccess = ctx.Resolve<IDataAccess<Domain.Geofence>>();
                var jobAddressAccess = ctx.Resolve<IDataAccess<Domain.JobAddress>>();
                var jobRestrictionEmployeeAccess = ctx.Resolve<IDataAccess<Domain.JobRestrictionEmployee>>();
                var jobRestrictionGroupAccess = ctx.Resolve<IDataAccess<Domain.JobRestrictionGroup>>();
                var taskJobAccess = ctx.Resolve<IDataAccess<Domain.TaskRestrictionJob>>();
                var lastUsedEmployeeItemAccess = ctx.Resolve<IDataAccess<Domain.LastUsedEmployeeItem>>();
                var jobStageDataAccess = ctx.Resolve<IDataAccess<JobStage>>();
                var jobAttachmentAccess = ctx.Resolve<IDataAccess<Domain.JobAttachment>>();
                return new JobDataAccess(db,
                    geofenceAccess,
                    jobAddressAccess,
                    jobRestrictionEmployeeAccess,
                    jobRestrictionGroupAccess,
                    taskJobAccess,
                    lastUsedEmployeeItemAccess,
                    jobStageDataAccess,
                    jobAttachmentAccess);
            })
            .As<IDataAccess<Domain.Job>>();

            // The job-attachment access is built on the general attachment access, and this
            // registration is what the JobDataAccess and JobService factories receive for
            // IDataAccess<JobAttachment>.
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                var attachmentDataAccess = ctx.Resolve<IDataAccess<Domain.Attachment>>();
                return new JobAttachmentDataAccess(db, attachmentDataAccess);
            })
            .As<IDataAccess<Domain.JobAttachment>>();

            // JobService takes sixteen dependencies by position; jobRepository here is the
            // JobDataAccess registered above and jobDomainMapper is the JobDomainMapper, while the
            // API, network, settings, reporting, key-value store, customer and employee services
            // come from registrations elsewhere in the container.
            builder.Register(ctx =>
            {
                var jobRepository = ctx.Resolve<IDataAccess<Domain.Job>>();
                var groupRepository = ctx.Resolve<IDataAccess<Domain.Group>>();
                var employeeRepository = ctx.Resolve<IDataAccess<Domain.Employee>>();
                var geofenceRepository = ctx.Resolve<IDataAccess<Domain.Geofence>>();
                var lastUsedEmployeeRepository = ctx.Resolve<IDataAccess<Domain.LastUsedEmployeeItem>>();
                var jobAttachmentRepository = ctx.Resolve<IDataAccess<Domain.JobAttachment>>();
                var customerRepository = ctx.Resolve<IDataAccess<Domain.Customer>>();
                var taskCodeRepository = ctx.Resolve<IDataAccess<Domain.TaskCode>>();
                var jobDomainMapper = ctx.Resolve<IDomainMapper<Domain.Job, JobModel>>();
                var jobApi = ctx.Resolve<IJobApi>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var settings = ctx.Resolve<ISettingsService>();
                var reportingService = ctx.Resolve<IReportingService>();
                var keyValueStore = ctx.Resolve<IKeyValueStore>();
                var customerService = ctx.Resolve<ICustomerService>();
                var employeeService = ctx.Resolve<IEmployeeService>();
                return new JobService(jobRepository, groupRepository, employeeRepository, geofenceRepository,
                    lastUsedEmployeeRepository, jobAttachmentRepository, customerRepository, taskCodeRepository, jobDomainMapper, jobApi,
                    networkStatus, settings, reportingService, keyValueStore, customerService, employeeService);

            }).As<IJobService>();
        }
    }
}
