/*
 * Registers the employee mappers, employee data access and employee service with Autofac. Each
 * registration is a lambda that resolves its dependencies from the container only when first
 * requested, so the order of registrations inside Load does not matter. The service depends on the
 * employee data access and employee mapper registered here, which in turn use the permission
 * mapper and permission data access.
 */
using Autofac;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Employees
{
	public class EmployeeModule : AutoRegisterModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			// The employee mapper receives the permission mapper resolved from the container, not
			// a new instance of its own.
			builder.Register(ctx => new EmployeeModelDomainMapper(ctx.Resolve<IDomainMapper<EmployeePermission, EmployeePermissionModel>>()))
			       .As<IDomainMapper<Employee, EmployeeModel>>();
			
			builder.Register(ctx => new EmployeePermissionDomainMapper())
			       .As<IDomainMapper<EmployeePermission, EmployeePermissionModel>>();

			builder.Register(ctx =>
				{
					var db = ctx.Resolve<IVelraNiaDatabase>();
					var permissions = ctx.Resolve<IDataAccess<EmployeePermission>>();

					return new EmployeeDataAccess(db, permissions);
				})
			       .As<IDataAccess<Employee>>();
			
			builder.Register(ctx =>
				{
					var access = ctx.Resolve<IDataAccess<Employee>>();
					var permissions = ctx.Resolve<IDataAccess<EmployeePermission>>();
					var groups = ctx.Resolve<IDataAccess<Group>>();
					var employeeApi = ctx.Resolve<IEmployeeApi>();
					var employeeMapper = ctx.Resolve<IDomainMapper<Employee, EmployeeModel>>();
					var companySettings = ctx.Resolve<IDataAccess<CompanySettings>>();
					var crewHistory = ctx.Resolve<IDataAccess<CrewHistory>>();
					var networkStatus = ctx.Resolve<INetworkStatus>();
					var featureSet = ctx.Resolve<IFeatureSet<Features>>();

					return new EmployeeService(access, permissions, groups, employeeApi, employeeMapper,
						companySettings, crewHistory, networkStatus, featureSet);
				})
			       .As<IEmployeeService>()
			       .SingleInstance();
		}
	}
}
