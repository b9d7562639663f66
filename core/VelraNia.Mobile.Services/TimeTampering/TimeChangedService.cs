/*
 * Keeps a stored baseline of device uptime, a UTC timestamp and the local time zone id, and
 * compares it with the present to detect a reboot or a jump in the wall clock. Subclasses supply
 * the uptime and a stream of device time changes. InitializeWithValue seeds the baseline from a
 * given server time. CheckForSystemReboot re-saves the baseline whenever it finds a mismatch, so
 * each check measures from the last reset.
 */
using System;
using VelraNia.Mobile.Extensions;
using Serilog;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Services.TimeTampering
{
    public abstract class TimeChangedService
    {
        /// <summary>
        /// Uptime is stored as a double of total milliseconds.
        /// </summary>
        private const string LastSystemTimeKey = "TimeChanges:LastSystemTime";
        private const string LastDateTimeStampKey = "TimeChanges:LastDateTimeStamp";
        private const string LastTimeZoneIdKey = "TimeChanges:LastTimeZoneId";

        private readonly ILogger _logger;
        private readonly IKeyValueStore _keyValueStore;

        public abstract IObservable<DateTime> DeviceTimeChanges { get; }

        public abstract TimeSpan GetTimeSinceBoot();

        protected TimeChangedService(ILogger logger, IKeyValueStore keyValueStore)
        {
            _logger = logger;
            _keyValueStore = keyValueStore;
        }

        public void InitializeWithValue(DateTime serverTime)
        {
            var timeSinceBoot = GetTimeSinceBoot();
            SaveTimeChangedInfo(timeSinceBoot, serverTime);
        }

        public void SaveTimeChangedInfo(TimeSpan systemBootTime, DateTime utcTimeStamp)
        {
            _keyValueStore.Set(LastSystemTimeKey, systemBootTime.TotalMilliseconds);
            _keyValueStore.Set(LastDateTimeStampKey, utcTimeStamp);
            _keyValueStore.Set(LastTimeZoneIdKey, TimeZoneInfo.Local.Id);
        }

        /// <summary>
        /// Whether a baseline exists depends only on the uptime key; the timestamp and zone id are
        /// then read with defaults.
        /// </summary>
        public bool HasPreviousTimeChangedInfo(out TimeSpan lastSystemBootTime, out DateTime lastDateTimeStamp, out string lastTimeZoneId)
        {
            if (!_keyValueStore.ContainsKey(LastSystemTimeKey))
            {
                lastSystemBootTime = TimeSpan.Zero;
                lastDateTimeStamp = default(DateTime);
                lastTimeZoneId = null;
                return false;
            }
            
            lastSystemBootTime = TimeSpan.FromMilliseconds(_keyValueStore.GetDouble(LastSystemTimeKey, 0));
            lastDateTimeStamp = _keyValueStore.GetDateTime(LastDateTimeStampKey, default(DateTime));
            lastTimeZoneId = _keyValueStore.GetString(LastTimeZoneIdKey, null);
            return true;
        }


        /// <summary>
        /// Returns true and re-saves the baseline when uptime went backwards or elapsed wall time
        /// disagrees with elapsed uptime. With nothing stored, both differences are zero and it
        /// returns false without saving.
        /// </summary>
        public virtual bool CheckForSystemReboot(DateTime utcNow)
        {
            var thisSystemBootTime = GetTimeSinceBoot();

            void ResetData()
            {
                SaveTimeChangedInfo(thisSystemBootTime, utcNow);
                _logger.Information("Reboot Detected - Resetting data");
            }

            var lastSystemBootTime = TimeSpan.FromMilliseconds(_keyValueStore.GetDouble(LastSystemTimeKey, 0));
            // Zero means no baseline; using the current uptime makes the boot difference zero.
            if (lastSystemBootTime == TimeSpan.Zero)
            {
                lastSystemBootTime = thisSystemBootTime;
            }
            // Defaulting to utcNow makes elapsed wall time zero when no timestamp was saved.
            var lastDateTimeStamp = _keyValueStore.GetDateTime(LastDateTimeStampKey, utcNow);

            var systemBootDif = thisSystemBootTime - lastSystemBootTime;

            // Uptime lower than the stored value means the device restarted.
            if (systemBootDif < TimeSpan.Zero)
            {
                ResetData();
                return true;
            }

            var currentDif = utcNow - lastDateTimeStamp;
            // Days and seconds are dropped before rounding: stored uptime 10 min at 12:00, now
            // uptime 70 min at 13:00 gives 1h against 1h, so false; a clock set to 15:00 gives 3h
            // against 1h, so true.
            var roundedCurrentDif = new TimeSpan(currentDif.Hours, currentDif.Minutes, 0).RoundTo(5);
            var roundedBootTimeDif = new TimeSpan(systemBootDif.Hours, systemBootDif.Minutes, 0).RoundTo(5);

            if (roundedCurrentDif != roundedBootTimeDif)
            {
                ResetData();
                return true;
            }

            return false;
        }
    }
}
