/*
 * Builds three job lists for the current employee: nearby, recently used and all. For an
 * authenticated user it reads the nearby-jobs setting to choose a search radius, then loads the
 * sorted all and recent lists on a background task. Nearby jobs are looked up only when location
 * is permitted and enabled and the setting turns the feature on; the current position is then
 * fetched and passed to the job service. An unauthenticated user gets three empty lists.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Helpers
{
    public class JobHelper : IJobHelper
    {
        /// <summary>
        /// Wait limit passed to GetPresentLocation when fetching coordinates for the nearby lookup.
        /// </summary>
        private const int MaxWaitTime = 5;

        /// <summary>
        /// Fallback radius when the setting is missing or its JobDistance is zero.
        /// </summary>
        public const int DefaultNearbyDistanceKm = 20;

        /// <summary>
        /// <see cref="IJobService"/>
        /// </summary>
        private readonly IJobService _jobService;

        /// <summary>
        /// Gets the user.
        /// </summary>
        private readonly Func<User> _getUser;

        /// <summary>
        /// <see cref="ISettingsService"/>
        /// </summary>
        private readonly ISettingsService _settings;

        /// <summary>
        /// <see cref="ILocationService"/>
        /// </summary>
        private readonly ILocationService _locationService;

        /// <summary>
        /// getUser is stored as a delegate, so the user is read on each call rather than fixed at
        /// construction.
        /// </summary>
        public JobHelper(
            IJobService jobService,
            ITaskService taskService,
            Func<User> getUser,
            ISettingsService settings,
            ILocationService locationService)
        {
            _jobService = jobService;
            _getUser = getUser;
            _settings = settings;
            _locationService = locationService;
        }

        /// <summary>
        /// Gets the grouped jobs for employee.
        /// </summary>
        public async Task<(IEnumerable<Job> NearbyList, IEnumerable<Job> RecentlyUsedList, IEnumerable<Job> AllList)> GetGroupedJobsForEmployee()
        {
            var user = _getUser();
            IEnumerable<Job> allJobs;
            IEnumerable<Job> recentJobs;
            if (user.IsAuthenticated)
            {
                int empId = user.EmployeeId;

                // Get nearby Job settings
                var nearbyJobsSettings = _settings.GetSetting(NearbyJobsSetting.Default);
                
                // Create a default nearby jobs
                IEnumerable<Job> nearbyJobs = Enumerable.Empty<Job>();

                // Since settings may not available, create a default distance
                int userJobDistance = DefaultNearbyDistanceKm;
                // Zero counts as unset: JobDistance 0 gives a radius of 20, while JobDistance 5
                // gives 5.
                if (nearbyJobsSettings != null && nearbyJobsSettings.JobDistance != 0)
                    userJobDistance = nearbyJobsSettings.JobDistance;

                // Ensure that we're not blocking the main thread and load jobs in the background.
                (allJobs, recentJobs) = await Task.Run(async () => await _jobService.GetSortedJobsForEmployee(empId));

                // Get all jobs
                var allJobList = allJobs.ToList();

                // If any condition fails, nearbyJobs stays empty while the recent and all lists
                // are still returned.
                if (_locationService.Permitted && _locationService.CurrentlyEnabled && nearbyJobsSettings != null && nearbyJobsSettings.IsEnabled)
                {
                    nearbyJobs = await Task.Run(async () => {

                        var coordinates = await _locationService.GetPresentLocation(MaxWaitTime);
                        // A null position or one with HasError yields an empty nearby list instead
                        // of an exception.
                        if(coordinates != null && !coordinates.HasError)
                        {
                            // The setting's MaxCount goes to the service with the radius, and only
                            // the job from each result is kept.
                            return (await _jobService.GetNearbyJobsForEmployee(
                                    empId,
                                    coordinates.Latitude,
                                    coordinates.Longitude,
                                    userJobDistance,
                                    nearbyJobsSettings.MaxCount)).Select(a => a.job);
                        }
                        return Enumerable.Empty<Job>();
                    });
                }

                return (nearbyJobs, recentJobs, allJobs);
            }

            // No service or location calls are made for an unauthenticated user.
            return (Enumerable.Empty<Job>(), Enumerable.Empty<Job>(), Enumerable.Empty<Job>());
        }
    }
}
