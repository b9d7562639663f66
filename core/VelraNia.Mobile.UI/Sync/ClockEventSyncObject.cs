/*
 * Groups clock events under one display title; the constructor starts the list with its first
 * event, and SyncViewDriver appends later events sharing that title.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.UI.Sync
{
    public class ClockEventSyncObject
    {
        public string Title { get; set; }
        public List<ClockEvent> ClockEvents { get; set; }

        public ClockEventSyncObject(string title, ClockEvent ce)
        {
            Title = title;
            ClockEvents = new List<ClockEvent>();
            ClockEvents.Add(ce);
        }
    }
}
