/*
 * Registers the group mapper, data access and service with Autofac, wiring GroupDataAccess in as
 * the IDataAccess<Group> that GroupService receives. Each factory resolves its dependencies from
 * the container when its service is requested.
 */
using Autofac;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Groups
{
    public class GroupsModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // DomainMapper
            builder.Register(ctx => new GroupDomainMapper())
                .As<IDomainMapper<Group, GroupModel>>();
            // DataAccess
            builder.Register(ctx =>
            {
                var db = ctx.Resolve<IVelraNiaDatabase>();
                // Resolving GroupDataAccess fails if the container has no
                // IDataAccess<EmployeeGroup> registration.
                var employeeGroupDataAccess = ctx.Resolve<IDataAccess<EmployeeGroup>>();
                return new GroupDataAccess(db, employeeGroupDataAccess);
            })
                .As<IDataAccess<Group>>();
            // Service
            builder.Register(ctx =>
            {
                var groupDataAccess = ctx.Resolve<IDataAccess<Group>>();
                var groupDomainMapper = ctx.Resolve<IDomainMapper<Group, GroupModel>>();
                return new GroupService(groupDataAccess, groupDomainMapper);
            })
                .As<IGroupService>();
        }
    }
}
