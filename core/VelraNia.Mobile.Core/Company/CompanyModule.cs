/*
 * Wires company-settings services into Autofac. One factory builds the domain mapper around the
 * job-stage mapper, and another builds the data access from the database plus the job-stage data
 * access. Both resolve their dependencies from the container each time they run, so those
 * dependencies must already be registered.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using System.Linq;using Domain = VelraNia.Mobile.Domain;


namespace VelraNia.Mobile.Core.Company
{
    public class CompanyModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered only under the mapper interface, so consumers cannot resolve
            // CompanySettingsDomainMapper by its concrete type.
            builder.Register(
                    ctx => new CompanySettingsDomainMapper(ctx.Resolve<IDomainMapper<Domain.Jobs.JobStage, JobStageModel>>()))
                .As<IDomainMapper<Domain.CompanySettings, CompanySettingsModel>>();

            builder.Register(ctx =>
                {
                    var db = ctx.Resolve<IVelraNiaDatabase>();
                    var operationJobStageDataAccess = ctx.Resolve<IDataAccess<Domain.Jobs.JobStage>>();

                    return new CompanySettingsDataAccess
                    (
                        db,
                        operationJobStageDataAccess
                    );
                })
                .As<IDataAccess<Domain.CompanySettings>>();
        }
    }
}
