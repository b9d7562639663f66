/*
 * Registers the geofence domain mapper and the geofence service with the Autofac container. The
 * service factory resolves its three dependencies from the container whenever IGeofenceService is
 * requested.
 */
using Autofac;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Geofences;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Geofences
{
    public class GeofenceModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // DomainMapper
            builder.Register(ctx => new GeofenceDomainMapper())
                .As<IDomainMapper<Geofence, GeofenceModel>>();
            // Service
            builder.Register(ctx =>
            {
                var jobService = ctx.Resolve<IJobService>();
                // Resolves a delegate rather than a User. Each time the delegate is invoked it
                // resolves a User from the container, so the service does not hold one captured at
                // construction.
                var user = ctx.Resolve<System.Func<User>>();
                var geofenceService = ctx.Resolve<ICSGeofenceService>();

                return new GeofenceService(jobService, user, geofenceService);                
            })
                .As<IGeofenceService>();
        }
    }
}
