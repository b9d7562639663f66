/*
 * Declares one async step that syncs geofences from a package of job models.
 */
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Geofences
{
    public interface IGeofenceService
    {
        Task<bool> SyncGeofences(SyncPackage<JobModel> jobPackage);
    }
}
