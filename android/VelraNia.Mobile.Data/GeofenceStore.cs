/*
 * Converts geofences between the GeofenceModel shape that callers use and the Domain.Geofence rows
 * kept through an injected IDataAccess, which is the only state the store holds. The two
 * add-or-update methods run synchronously on the caller's thread. The delete, clear and read
 * methods are wrapped in Task.Run, so their work runs on the thread pool. Every path goes through
 * ToGeofence or ToModel, which copy the same six fields and pair EnterActions and ExitActions with
 * EnterActionFlags and ExitActionFlags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Data
{
    public class GeofenceStore : IGeofenceStore
    {
        private readonly IDataAccess<VelraNia.Mobile.Domain.Geofence> _geofenceDataAccess;

        public GeofenceStore(IDataAccess<VelraNia.Mobile.Domain.Geofence> geofenceDataAccess)
        {
            _geofenceDataAccess = geofenceDataAccess;
        }

        /// <summary>
        /// A null model is skipped silently, and nothing is written.
        /// </summary>
        public void AddOrUpdateGeofence(GeofenceModel geofenceModel)
        {
            if (geofenceModel != null)
            {
                var geofence = ToGeofence(geofenceModel);
                _geofenceDataAccess.InsertOrReplace(geofence);
            }
        }

        public void AddOrUpdateGeofences(IEnumerable<GeofenceModel> geofenceModelList)
        {
            if (!geofenceModelList.IsNullOrEmpty())
            {
                // Select is deferred, so ToGeofence only runs when the sequence is enumerated. A
                // null element in the list therefore throws during that enumeration rather than on
                // this line.
                var geofenceList = geofenceModelList.Select(ToGeofence);
                if (!geofenceList.IsNullOrEmpty())
                {
                    _geofenceDataAccess.InsertOrReplaceAll(geofenceList);
                }
            }
        }

        /// <summary>
        /// Keys that match no stored geofence are ignored, and an empty key list deletes nothing.
        /// </summary>
        public Task DeleteGeofences(IEnumerable<string> keys)
        {
            return Task.Run(() =>
            {
                if (!keys.IsNullOrEmpty())
                {
                    // The hash set makes each membership test constant time, so filtering every
                    // stored row takes a single pass, and duplicate keys collapse to one.
                    var idHashSet = keys.ToHashSet();
                    // ToList finishes reading the stored rows before any of them are deleted.
                    var geofencesToDelete = _geofenceDataAccess.Get().Where(a => idHashSet.Contains(a.Identifier)).ToList();
                    if (!geofencesToDelete.IsNullOrEmpty())
                    {
                        // Delete from our db persistence
                        _geofenceDataAccess.DeleteAll(geofencesToDelete);
                    }
                }
            });
        }

        public Task<IEnumerable<GeofenceModel>> GetStoredGeofences()
        {
            return Task.Run(() =>
            {
                var storedGeofenceList = _geofenceDataAccess.Get();
                // Select is deferred, so ToModel runs when the caller enumerates the result, after
                // this task has finished.
                return storedGeofenceList.Select(a => ToModel(a));
            });
        }

        public Task<GeofenceModel> GetStoredGeofence(string key)
        {
            return Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(key))
                {
                    // A null or empty key returns null without a lookup. A lookup that finds no
                    // match also yields null.
                    var geofence = _geofenceDataAccess.Find(_ => _.Identifier == key);
                    return geofence != null ? ToModel(geofence) : null;
                }
                return null;
            });
        }

        public Task ClearAllGeofences()
        {
            return Task.Run(() =>
            {
                // All rows are read into a list first and then handed to DeleteAll; an empty store
                // skips the delete call.
                var geofenceList = _geofenceDataAccess.Get().ToList();
                if (!geofenceList.IsNullOrEmpty())
                {
                    // Delete all from our db persistence
                    _geofenceDataAccess.DeleteAll(geofenceList);
                }
            });
        }

        private Domain.Geofence ToGeofence(GeofenceModel model)
        {
            return new VelraNia.Mobile.Domain.Geofence()
            {
                EnterActionFlags = model.EnterActions,
                ExitActionFlags = model.ExitActions,
                Identifier = model.Identifier,
                Latitude = model.Latitude,
                Longitude = model.Longitude,
                Radius = model.Radius
            };
        }

        private GeofenceModel ToModel(Domain.Geofence fence)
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
