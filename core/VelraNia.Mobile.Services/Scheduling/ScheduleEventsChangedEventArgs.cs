using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Services.Scheduling
{
    public class ScheduleEventsChangedEventArgs : EventArgs
    {
        public ScheduleEventsChangedEventArgs(IEnumerable<ScheduleEventUIModel> changedEvents)
        {
            // The sequence is kept as passed, so a lazy query runs again each time a handler
            // enumerates it.
            ChangedEvents = changedEvents;
        }

        public IEnumerable<ScheduleEventUIModel> ChangedEvents { get; }
    }
}
