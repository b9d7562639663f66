using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.ClockEvents
{
    public interface IClockEventService
    {
        event EventHandler ClockEventStateSynced;

        Task DeleteClockEventsSynced();
        IReadOnlyList<ClockEvent> GetClockEventsUnsynced();
        ClockEvent FindSimilarLocalClockEvent(ClockEvent ce);
        Task SetClockEventLocations();
        Task<IEnumerable<ClockEvent>> GetClockEventsForTimeline(int employeeId);
    }
}
