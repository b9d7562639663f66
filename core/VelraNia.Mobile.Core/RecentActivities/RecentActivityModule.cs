/*
 * Registers the recent-activity service with Autofac, building it from a cap of 10 and the
 * resolved RecentActivity data access each time it is resolved.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI;

using Autofac;

namespace VelraNia.Mobile.Core.RecentActivities
{
	public class RecentActivityModule : AutoRegisterModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.Register(ctx =>
				{
					const int maxActivities = 10;
					var dataAccess = ctx.Resolve<IDataAccess<RecentActivity>>();
					return new RecentActivityService(maxActivities, dataAccess);
				})
				.As<IRecentActivityService>();
		}
	}
}
