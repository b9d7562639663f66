/*
 * Keeps five fixed job records and hands them to MockJobApi for lookup, listing and sync. Jobs 1,
 * 2, 3 and 5 have a geofence with Radius 100 that notifies on both enter and exit. Job 4 has no
 * geofence and job 5 has no address, which gives callers cases where one part is absent. The array
 * is shared static state, so the same JobModel instances are returned on every call and edits to
 * them persist.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.WebApi.MockApi.Job
{
    internal class MockDataForJobApi
    {
        /// <summary>
        /// Order matters: UpdateStage returns element 0, and GetSyncPackageForJob inserts the jobs
        /// in this order.
        /// </summary>
        private static JobModel[] _jobModels = new[]
        {
            new JobModel
            {
                // Within each job, JobAddress.JobId and JobAddressId equal JobId, and the geofence
                // Identifier is derived from the same number through
                // Geofence.GeoFenceJobIdentifier.
                Description = "Test Job 1 Description",
                JobId = 1,
                JobNumber = "1",
                Name = "Test Job 1",
                Geofence = new GeofenceModel
                {
                    EnterActions = CSRegionActionFlags.NOTIFY,
                    ExitActions = CSRegionActionFlags.NOTIFY,
                    Identifier = Geofence.GeoFenceJobIdentifier(1),
                    Latitude = 39.798022,
                    Longitude = -121.851437,
                    Radius = 100
                },
                JobAddress = new JobAddressModel
                {
                    City = "Test City 1",
                    Country = "Text Country 1",
                    JobAddressId = 1,
                    JobId = 1,
                    PostalCode = "12345",
                    StateProv = "TS",
                    Street = "1 Test Street"
                }
            },
            new JobModel
            {
                Description = "Test Job 2 Description",
                JobId = 2,
                JobNumber = "2",
                Name = "Test Job 2",
                Geofence = new GeofenceModel
                {
                    EnterActions = CSRegionActionFlags.NOTIFY,
                    ExitActions = CSRegionActionFlags.NOTIFY,
                    Identifier = Geofence.GeoFenceJobIdentifier(2),
                    Latitude = 99.2340973,
                    Longitude = 130.34098,
                    Radius = 100
                },
                JobAddress = new JobAddressModel
                {
                    City = "Test City 2",
                    Country = "Text Country 2",
                    JobAddressId = 2,
                    JobId = 2,
                    PostalCode = "12345",
                    StateProv = "TS",
                    Street = "2 Test Street"
                }
            },
            new JobModel
            {
                Description = "Test Job 3 Description",
                JobId = 3,
                JobNumber = "3",
                Name = "Test Job 3",
                Geofence = new GeofenceModel
                {
                    EnterActions = CSRegionActionFlags.NOTIFY,
                    ExitActions = CSRegionActionFlags.NOTIFY,
                    Identifier = Geofence.GeoFenceJobIdentifier(3),
                    Latitude = 39.775956,
                    Longitude = -121.843773,
                    Radius = 100
                },
                JobAddress = new JobAddressModel
                {
                    City = "Test City 3",
                    Country = "Text Country 3",
                    JobAddressId = 3,
                    JobId = 3,
                    PostalCode = "12345",
                    StateProv = "TS",
                    Street = "3 Test Street"
                }
            },
            new JobModel
            {
                Description = "Test Job 4 Description",
                JobId = 4,
                JobNumber = "4",
                Name = "Test Job 4",
                JobAddress = new JobAddressModel
                {
                    City = "Test City 4",
                    Country = "Text Country 4",
                    JobAddressId = 4,
                    JobId = 4,
                    PostalCode = "12345",
                    StateProv = "TS",
                    Street = "4 Test Street"
                }
            },
            new JobModel
            {
                Description = "Test Job 5 Description",
                JobId = 5,
                JobNumber = "5",
                Name = "Test Job 5",
                Geofence = new GeofenceModel
                {
                    EnterActions = CSRegionActionFlags.NOTIFY,
                    ExitActions = CSRegionActionFlags.NOTIFY,
                    Identifier = Geofence.GeoFenceJobIdentifier(5),
                    Latitude = 39.2340973,
                    Longitude = -121.34098,
                    Radius = 100
                }
            }
        };

        /// <summary>
        /// Copies the array to a list, then scans it for the id. An id not present, such as 6,
        /// gives null.
        /// </summary>
        internal static JobModel GetJobModel(int jobId)
        {
            return (from x in _jobModels.ToList() where x.JobId == jobId select x).FirstOrDefault();
        }

        /// <summary>
        /// Returns the array itself typed as a sequence, not a copy.
        /// </summary>
        internal static IEnumerable<JobModel> GetJobModels()
        {
            return _jobModels;
        }

        /// <summary>
        /// AsEnumerable on an array returns the same array, so Inserts holds the live records. All
        /// five jobs are sent as inserts on every call, with SyncDate set to local time now.
        /// </summary>
        internal static SyncPackage<JobModel> GetSyncPackageForJob()
        {
            return new SyncPackage<JobModel>
            {
                SyncDate = DateTime.Now,
                Inserts = _jobModels.AsEnumerable()
            };
        }

        /// <summary>
        /// The job argument is ignored. The array is never empty, so the result is always job 1 and
        /// never null.
        /// </summary>
        internal static JobModel UpdateStage(JobModel job)
        {
            return (from x in _jobModels.ToList() select x).FirstOrDefault();
        }
    }
}
