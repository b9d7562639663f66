/*
 * Reconciles the geofences registered through the platform geofence service with the signed-in
 * employee's jobs after a job sync. SyncGeofences reads the registered geofences and the
 * employee's jobs. It then uses the two private helpers to collect geofences from inserted and
 * updated jobs, and keys to drop for deleted jobs or jobs without a geofence. Geofences whose job
 * the employee cannot see are removed rather than registered. Removal runs before registration,
 * and the result is false if either call reports an error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Geofences;
using VelraNia.Mobile.Services.Jobs;
using System;

namespace VelraNia.Mobile.Core.Geofences
{
    public class GeofenceService : IGeofenceService
    {
        readonly IJobService _jobService;
        readonly Func<User> _userFunc;

        readonly ICSGeofenceService _csGeofenceService;

        public GeofenceService(IJobService jobService, Func<User> userFunc, ICSGeofenceService csGeofenceService)
        {
            _jobService = jobService;
            _userFunc = userFunc;

            _csGeofenceService = csGeofenceService;
        }

        /// <summary>
        /// Returns true and does nothing when the current user is not an AuthenticatedUser. A
        /// package geofence counts as allowed only if its Identifier equals GeoFenceJobIdentifier
        /// of one of the employee's job ids.
        /// </summary>
        public async Task<bool> SyncGeofences(SyncPackage<JobModel> jobPackage)
        {
            bool returnValue = true;

            var user = _userFunc() as AuthenticatedUser;

            if (user != null)
            {
                var currentGeofenceList = (await _csGeofenceService.GetCurrentGeofences()).ToList();

                HashSet<string> geofenceKeysToRemove = new HashSet<string>();
                List<GeofenceModel> geofenceModelsToRegister = new List<GeofenceModel>();

                // Get the jobs the Employee is allowed to see + their Geofences.
                var employeessJobs = await _jobService.GetJobsForEmployee(user.EmployeeId);

                // With no visible jobs, every registered geofence is removed and nothing is
                // registered, whatever the package holds.
                if (employeessJobs.IsNullOrEmpty())
                {
                    geofenceKeysToRemove = currentGeofenceList.Select(a => a.Identifier).ToHashSet();
                }
                else
                {
                    var allowedGeofenceIdHashSet = employeessJobs.Select(a => Geofence.GeoFenceJobIdentifier(a.JobId)).ToHashSet();

                    var jobPackageGeofenceModels = GetGeofencesToUpdate(jobPackage).ToList();

                    // Get the Geofences to remove for deleted jobs and jobs that no longer have a Geofence.
                    geofenceKeysToRemove = GetGeofenceKeysToRemove(jobPackage, currentGeofenceList).ToHashSet();

                    // These keys are not checked against the registered list, so keys that were
                    // never registered can also be passed to RemoveGeofencesAsync.
                    var geofenceKeysWhereJobNotAllowed = jobPackageGeofenceModels.Where(a => !allowedGeofenceIdHashSet.Contains(a.Identifier)).Select(a => a.Identifier).ToHashSet();

                    geofenceKeysToRemove.UnionWith(geofenceKeysWhereJobNotAllowed);

                    geofenceModelsToRegister = jobPackageGeofenceModels.Where(a => allowedGeofenceIdHashSet.Contains(a.Identifier)).ToList();
                }
                returnValue = true;

                if (!geofenceKeysToRemove.IsNullOrEmpty())
                {
                    var removeGeofencesReturnObject = await _csGeofenceService.RemoveGeofencesAsync(geofenceKeysToRemove.ToArray());

                    // A failed removal does not stop registration; both calls run, and an error
                    // from either one turns the result false.
                    if (removeGeofencesReturnObject.HasError)
                    {
                        returnValue = false;
                    }
                }

                if (!geofenceModelsToRegister.IsNullOrEmpty())
                {
                    var registerGeofencesReturnObject = await _csGeofenceService.AddGeofencesAsync(geofenceModelsToRegister);

                    if (registerGeofencesReturnObject.HasError)
                    {
                        returnValue = false;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Collects the geofences carried by inserted and updated jobs, skipping null jobs and jobs
        /// without a geofence. Distinct drops duplicates according to GeofenceModel's equality. A
        /// null package gives an empty sequence.
        /// </summary>
        private IEnumerable<GeofenceModel> GetGeofencesToUpdate(SyncPackage<JobModel> package)
        {
            if (package == null)
            {
                return Enumerable.Empty<GeofenceModel>();
            }

            var geofencesFromInserts = !package.Inserts.IsNullOrEmpty() ? package.Inserts.Where(a => a != null && a.Geofence != null).Select(a => a.Geofence).ToList()
                : Enumerable.Empty<GeofenceModel>();
            var geofencesFromUpdates = !package.Updates.IsNullOrEmpty() ? package.Updates.Where(a => a != null && a.Geofence != null)
                .Select(a => a.Geofence).ToList() : Enumerable.Empty<GeofenceModel>();

            return geofencesFromInserts.Concat(geofencesFromUpdates).Distinct();
        }

        /// <summary>
        /// Returns only keys that are already registered, so jobs that never had a geofence yield
        /// nothing. For example, an updated job with a null Geofence whose identifier is in the
        /// registered set is removed, while the same job with nothing registered is skipped. A null
        /// package or an empty registered list returns an empty set.
        /// </summary>
        private IEnumerable<string> GetGeofenceKeysToRemove(SyncPackage<JobModel> package, IEnumerable<GeofenceModel> currentGeofenceModelList)
        {
            HashSet<string> geofenceKeysToRemove = new HashSet<string>();

            if (package == null || currentGeofenceModelList.IsNullOrEmpty())
            {
                return geofenceKeysToRemove;
            }

            var currentGeofenceModelIdentifierHashSet = currentGeofenceModelList.Where(a => a != null && !string.IsNullOrEmpty(a.Identifier)).Select(a => a.Identifier).ToHashSet();

            if (!package.Deletes.IsNullOrEmpty())
            {
                // Deleted jobs are removed whether or not they still carry a geofence object.
                var jobDeletesIdentifierHashSet = package.Deletes.Where(a => a != null && currentGeofenceModelIdentifierHashSet.Contains(Geofence.GeoFenceJobIdentifier(a.JobId))).Select(a => Geofence.GeoFenceJobIdentifier(a.JobId)).ToHashSet();

                if (!jobDeletesIdentifierHashSet.IsNullOrEmpty())
                {
                    geofenceKeysToRemove.UnionWith(jobDeletesIdentifierHashSet);
                }
            }

            if (!package.Updates.IsNullOrEmpty())
            {
                // Get the Geofence keys for Updates where there are no Geofences assigned to a Job.
                var jobUpdatesIdentifierHashSet = package.Updates.Where(a => a != null && a.Geofence == null && currentGeofenceModelIdentifierHashSet.Contains(Geofence.GeoFenceJobIdentifier(a.JobId))).Select(a => Geofence.GeoFenceJobIdentifier(a.JobId)).ToHashSet();

                if (!jobUpdatesIdentifierHashSet.IsNullOrEmpty())
                {
                    geofenceKeysToRemove.UnionWith(jobUpdatesIdentifierHashSet);
                }
            }

            if (!package.Inserts.IsNullOrEmpty())
            {
                // Get the Geofence keys for Inserts where there are no Geofences assigned to a Job.
                var jobInsertIdentifierHashSet = package.Inserts.Where(a => a != null && a.Geofence == null && currentGeofenceModelIdentifierHashSet.Contains(Geofence.GeoFenceJobIdentifier(a.JobId))).Select(a => Geofence.GeoFenceJobIdentifier(a.JobId)).ToHashSet();

                if (!jobInsertIdentifierHashSet.IsNullOrEmpty())
                {
                    geofenceKeysToRemove.UnionWith(jobInsertIdentifierHashSet);
                }
            }

            return geofenceKeysToRemove;
        }
    }
}
