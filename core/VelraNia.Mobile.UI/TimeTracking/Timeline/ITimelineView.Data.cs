/*
 * Defines the timeline entry kinds and adds LoadData, which takes read-only timeline job items, to
 * the partial ITimelineView.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public enum TimelineDataItemType
    {
        ClockIn,
        ClockOut,
        StartBreak,
        EndBreak,
        Switch,
        GpsTrakGroup,
        /// <summary>
        /// There are only six distinct values, 0 to 5, and the remaining names are aliases. For
        /// example, NewTask and JobSwitch both equal Switch, which is 4.
        /// </summary>
        NewTask = Switch,
        WorkStart = ClockIn,
        End = ClockOut,
        WorkResume = EndBreak,
        JobSwitch = Switch,
        GpsTrak = GpsTrakGroup,
        GpsTrakContainer = GpsTrakGroup
    }

    public partial interface ITimelineView : IView
    {
        void LoadData(IReadOnlyCollection<TimelineJobItem> data);
    }
}
