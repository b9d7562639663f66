/*
 * Converts geofences between the stored Geofence entity and GeofenceModel in both directions by
 * copying each field one-to-one. A null input returns null. The action values move between
 * EnterActionFlags/ExitActionFlags on the entity and EnterActions/ExitActions on the model.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Geofences
{
    public class GeofenceDomainMapper : IDomainMapper<Geofence, GeofenceModel>
    {
        public Geofence MapToEntity(GeofenceModel model)
        {
            if (model == null)
                return null;

            // Returns a new Geofence object instead of altering the model passed in.
            return new Geofence
            {
                EnterActionFlags = model.EnterActions,
                ExitActionFlags = model.ExitActions,
                Identifier = model.Identifier,
                Latitude = model.Latitude,
                Longitude = model.Longitude,
                Radius = model.Radius
            };
        }

        public GeofenceModel MapToModel(Geofence entity)
        {
            if (entity == null)
                return null;

            return new GeofenceModel
            {
                EnterActions = entity.EnterActionFlags,
                ExitActions = entity.ExitActionFlags,
                Identifier = entity.Identifier,
                Latitude = entity.Latitude,
                Longitude = entity.Longitude,
                Radius = entity.Radius
            };
        }
    }
}
