/*
 * Holds the navigation callbacks the time clock driver invokes for the job picker, job details,
 * clock-out, help and timeline.
 */
using System;

namespace VelraNia.Mobile.UI.TimeTracking.TimeClock
{
    public class TimeClockViewParams
    {
        public Action ProceedToJobPicker { get; set; }

        public Action ProceedToJobDetails { get; set; }

        public Action ClockOutTapped { get; set; }

        public Action ProceedToHelpView { get; set; }

        public Action TimelineBtnTapped { get; set; }
    }
}
