/*
 * Converts geofence models to database Geofence records and back, leaving all storage to the
 * injected database. Writes convert each model with ToGeofence before an insert-or-replace, and
 * reads convert each stored record with ToModel. The database reference is the only state, so
 * every call goes straight to the database.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using System.Linq;

namespace VelraNia.Mobile.Data
{
    public class GeofenceStore : IGeofenceStore
    {
        private readonly IVelraNiaDatabase _velraNiaDb;

        public GeofenceStore(IVelraNiaDatabase velraNiaDatabase)
        {
            _velraNiaDb = velraNiaDatabase;
        }

        public void AddOrUpdateGeofence(GeofenceModel geofenceModel)
        {
            Geofence geofence = ToGeofence(geofenceModel);
            _velraNiaDb.InsertOrReplaceGeofence(geofence);
        }

        public void AddOrUpdateGeofences(IEnumerable<GeofenceModel> geofenceModels)
        {
            // Select is deferred, so each model is converted only when the database enumerates the
            // sequence.
            IEnumerable<Geofence> geofences = geofenceModels.Select(ToGeofence);
            _velraNiaDb.InsertOrReplaceGeofences(geofences);
        }

        public void DeleteGeofences(IEnumerable<string> keys)
        {
            _velraNiaDb.RemoveGeofences(keys);
        }

        public IEnumerable<GeofenceModel> GetStoredGeofences()
        {
            // The result is lazy, so enumerating it more than once builds new model objects each
            // time.
            return _velraNiaDb.GetGeofences().Select(ToModel);
        }

        public GeofenceModel GetStoredGeofence(string key)
        {
            Geofence geofence = _velraNiaDb.GetGeofence(key);
            // A key with no stored record yields null rather than an empty model.
            return geofence != null ? ToModel(geofence) : null;
        }

        public void ClearAllGeofences()
        {
            _velraNiaDb.ClearGeofences();
        }

        /// <summary>
        /// The model's EnterActions and ExitActions map to the record's EnterActionFlags and
        /// ExitActionFlags, and ToModel reverses this, so a round trip keeps all six values.
        /// </summary>
        private Geofence ToGeofence(GeofenceModel model)
        {
            return new Geofence()
            {
                EnterActionFlags = model.EnterActions,
                ExitActionFlags = model.ExitActions,
                Identifier = model.Identifier,
                Latitude = model.Latitude,
                Longitude = model.Longitude,
                Radius = model.Radius
            };
        }

        private GeofenceModel ToModel(Geofence fence)
        {
            return new GeofenceModel
            {
                Identifier = fence.Identifier,
                Latitude = fence.Latitude,
                Longitude = fence.Longitude,
                Radius = fence.Radius,
                EnterActions = fence.EnterActionFlags,
                ExitActions = fence.ExitActionFlags
            };
        }
    }
}
