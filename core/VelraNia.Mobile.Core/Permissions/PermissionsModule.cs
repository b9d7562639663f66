/*
 * Registers with Autofac the factories for employee permission data access and for the permission
 * lookup. Each factory builds its object from dependencies resolved out of the container and is
 * exposed only under its interface.
 */
using Autofac;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Permissions;

namespace VelraNia.Mobile.Core.Permissions
{
	public class PermissionsModule : AutoRegisterModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Exposed as IDataAccess<EmployeePermission>, so consumers get this composite of the
			// database and the two restriction data accessors.
			builder.Register<EmployeePermissionDataAccess>(ctx =>
			{
				var db = ctx.Resolve<IVelraNiaDatabase>();
				var restrictionEmployeeAccess = ctx.Resolve<IDataAccess<EmployeePermissionRestrictionEmployee>>();
				var restrictionGroupAccess = ctx.Resolve<IDataAccess<EmployeePermissionRestrictionGroup>>();
				return new EmployeePermissionDataAccess(db, restrictionEmployeeAccess, restrictionGroupAccess);
			})
				.As<IDataAccess<EmployeePermission>>();

			builder.Register<PermissionLookup>(ctx =>
			{
				var locationService = ctx.Resolve<VelraNia.Mobile.Services.Native.ILocationService>();
				// Resolved as a Func<User>, so PermissionLookup reads the current user at call
				// time instead of holding one fixed instance.
				var getUser = ctx.Resolve<System.Func<VelraNia.Mobile.Domain.Authentication.User>>();
				return new PermissionLookup(locationService, getUser);
			})
				.As<IPermissionLookup>();
		}
	}
}
