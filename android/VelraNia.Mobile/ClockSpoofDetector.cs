/*
 * Holds a six-hour log interval, a three-minute difference threshold and the last log time, and
 * runs CheckForRollback whenever the device time changes.
 */
using Android.Provider;
using System;

namespace VelraNia.Mobile
{
    public partial class ClockSpoofDetector
    {
        private readonly TimeSpan m_ClockDiffLogInterval = TimeSpan.FromHours(6);
        private readonly TimeSpan m_ClockDiffThreshold = TimeSpan.FromMinutes(3);
        private DateTime m_ClockDiffLastLogged = DateTime.MinValue;

        public void DeviceTimeChanged()
        {
            CheckForRollback();
        }
    }
}
