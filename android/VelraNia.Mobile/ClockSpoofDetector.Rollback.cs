using Android.OS;
using Serilog;
using System;

namespace VelraNia.Mobile
{
    public partial class ClockSpoofDetector
    {
        private DateTime m_BootTime = DateTime.MinValue;

        /// <summary>
        /// The device clock was set back when the boot time it implies (now less the time since boot) moved back
        /// by more than the threshold; logged at most once per log interval.
        /// </summary>
        private void CheckForRollback()
        {
            var now = DateTime.UtcNow;
            // Example: now 12:00:00 with 3,600,000 ms since boot gives a boot time of 11:00:00. If
            // the clock is set back 10 minutes, the next check gives 10:50:00 and clockDiff is 10
            // minutes.
            var bootTime = now - TimeSpan.FromMilliseconds(SystemClock.ElapsedRealtime());
            // The first call only records the boot time.
            var clockDiff = m_BootTime == DateTime.MinValue ? TimeSpan.Zero : m_BootTime - bootTime;
            m_BootTime = bootTime;

            var sinceLastLogged = now - m_ClockDiffLastLogged;
            // A negative sinceLastLogged (clock now behind the last log time) does not suppress
            // the warning.
            if (clockDiff < m_ClockDiffThreshold || (sinceLastLogged >= TimeSpan.Zero && sinceLastLogged < m_ClockDiffLogInterval))
            {
                return;
            }

            m_ClockDiffLastLogged = now;
            Log.Warning("Device clock set back by {ClockDiff}", clockDiff);
        }
    }
}
