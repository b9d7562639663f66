/*
 * Decides whether the installed build must or may be updated by comparing its version code with
 * server version data for the current OS. CompareVersionInfo reads that data through
 * GetSoredAppVersion. GetSoredAppVersion caches the result for one day under a single key and
 * fills it via GetInfoFromServer, which waits for connectivity before calling the version API. A
 * stored acknowledgment limits UpdateAvailable to once per server version. Any exception is
 * reported, logged and returned as Error.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Versioning;
using VelraNia.Mobile.WebApi;
using FluentCache;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

using User = VelraNia.Mobile.Domain.Authentication.User;

namespace VelraNia.Mobile.Core.Versioning
{
    public class VersionService : IVersionService
    {
        /// <summary>
        /// Cache key for the per-platform version result.
        /// </summary>
        private const string PlatformInfoKey = "current_platform";

        private readonly INetworkMonitor _networkMonitor;
        private readonly IVersionApi _versionApi;
        private readonly IKeyValueStore _keyValueStore;
        private readonly PlatformInfo _currentPlatform;
        private readonly IReportingService _reportingService;
        private readonly ILogger _logger;
        private readonly ICache _cache;
        private readonly Func<User> _userFactory;

        public VersionService(INetworkMonitor networkMonitor,
                              IVersionApi versionApi,
                              IKeyValueStore keyValueStore,
                              PlatformInfo currentPlatform,
                              IReportingService reportingService,
                              ILogger logger,
                              ICache cache,
                              Func<User> userFactory)
        {
            _networkMonitor = networkMonitor;
            _versionApi = versionApi;
            _keyValueStore = keyValueStore;
            _currentPlatform = currentPlatform;
            _reportingService = reportingService;
            _logger = logger;
            _cache = cache;
            _userFactory = userFactory;
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is callable only through
        /// IVersionService.
        /// </summary>
        async Task<VersionCompareResult> IVersionService.CompareVersionInfo(int thisAppVersionCode)
        {
            try
            {
                // Unauthenticated users get UpdateNotNeeded without any cache or server access.
                if(!_userFactory().IsAuthenticated)
                {
                    return VersionCompareResult.UpdateNotNeeded;
                }

                var appVersion = await GetSoredAppVersion();

                if(appVersion == null)
                {
                    return VersionCompareResult.Error;
                }

                // Example: installed 40 and minimum 42 gives UpdateRequired, whatever the
                // acknowledgment. An unsupported platform yields -1 and -1, so any non-negative
                // code falls through to UpdateNotNeeded.
                if (thisAppVersionCode < appVersion.MinimumSupportedVersion)
                {
                    return VersionCompareResult.UpdateRequired;
                }

                // Example: installed 45, current 47 and stored acknowledgment 46 returns
                // UpdateAvailable and stores 47. The next call finds 47 not below 47 and returns
                // UpdateNotNeeded. A missing acknowledgment reads as -1.
                if(thisAppVersionCode < appVersion.CurrentVersion && _keyValueStore.GetInt("user_ack_new_version", -1) < appVersion.CurrentVersion)
                {
                    _keyValueStore.Set("user_ack_new_version", appVersion.CurrentVersion);
                    return VersionCompareResult.UpdateAvailable;
                }

                return VersionCompareResult.UpdateNotNeeded;
            }
            catch(Exception ex)
            {
                _reportingService.HandledException(ex);
                _logger.Error(ex, nameof(IVersionService) + "." + nameof(IVersionService.CompareVersionInfo));
                return VersionCompareResult.Error;
            }
        }

        private Task<AppVersion> GetSoredAppVersion()
        {
           // The factory runs only when the key is missing or expired. A null result is
           // invalidated by InvalidateIf, so a failed fetch is retried on the next call instead of
           // being kept for a day.
           return _cache.WithKey(PlatformInfoKey).RetrieveUsingAsync(async () =>
            {
                var nfo = await GetInfoFromServer();

                if(nfo == null)
                {
                    _logger.Warning("No current version info was retrieved from the server. Response was null.");
                    return null;
                }

                AppVersion useNfo;
                if(nfo.TryGetValue(_currentPlatform.OS, out useNfo))
                {
                    _logger.Information("Current version retrieved from server -> Version: {version}, Min: {minimum}", useNfo.CurrentVersion, useNfo.MinimumSupportedVersion);
                    return useNfo;
                }
                else
                {
                    _logger.Warning("No current version info was retrieved from the server. Platform is not supported.");
                    // This non-null pair is cached for the full day, unlike a null response.
                    return new AppVersion(-1, -1);
                }
            }).InvalidateIf(c => c.Value == null)
              .ExpireAfter(TimeSpan.FromDays(1))
              .GetValueAsync();
        }

        private async Task<IDictionary<string, AppVersion>> GetInfoFromServer()
        {
            // When offline, this awaits the first monitor status that reports a connection, which
            // also delays CompareVersionInfo.
            if (!_networkMonitor.CurrentStatus.HasConnection)
            {
                await _networkMonitor.FirstOrDefaultAsync(nm => nm.HasConnection);
            }

            return await _versionApi.GetAppVersionInfo();
        }
    }
}
