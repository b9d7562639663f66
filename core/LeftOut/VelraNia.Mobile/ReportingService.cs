/*
 * Turns app actions such as clock-ins, breaks, clock-outs, low memory, rejected GPS points and
 * handled exceptions into named events with small string property dictionaries, and hands them to
 * an IReportingTransport. The typed helpers build their dictionaries and call Event, which passes
 * name and properties to the transport's Event. Exceptions go to its Error method and the user id
 * to SetUser. The transport is given once, in the constructor. EmptyService implements the
 * transport with empty bodies, so a ReportingService built on it discards every report.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Interfaces;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile
{
    public class ReportingService
    {
        /// <summary>
        /// Property names used by ClockedIn and LowMemory; callers building their own dictionaries
        /// for Event can reuse them.
        /// </summary>
        public const string SourceKey = "Source";
        public const string ViewKey = "View";

        private readonly IReportingTransport _reportingTransport;

        public ReportingService(IReportingTransport reportingService)
        {
            _reportingTransport = reportingService;
        }

        /// <summary>
        /// Event names sent to the transport; the string values are what the receiving side sees.
        /// </summary>
        public static class Events
        {
            public const string ClockedIn = "Clocked In";
            public const string BreakStarted = "Break Started";
            public const string BreakEnded = "Break Ended";
            public const string Switched = "Switched";
            public const string ClockedOut = "Clocked Out";
            public const string LowMemory = "Low Memory";
            public const string InvalidGpsTrak = "Invalid GpsTrak";
        }

        /// <summary>
        /// Source labels; ClockedIn does not use them, since it sends the enum text as the source.
        /// </summary>
        public static class Sources
        {
            public const string TimeClock = "Time Clock";
            public const string CrewClock = "Crew Clock";
            public const string Kiosk = "Kiosk";
            public const string Scheduler = "Scheduler";
        }

        /// <summary>
        /// The transport receives a null property dictionary here, not an empty one.
        /// </summary>
        public void Event(string eventName)
        {
            _reportingTransport.Event(eventName, null);
        }

        public void Event(string eventName, Dictionary<string, string> properties)
        {
            _reportingTransport.Event(eventName, properties);
        }

        /// <summary>
        /// The Source value is the enum's ToString text, which is the member name for a defined
        /// value and the number for an undefined one.
        /// </summary>
        public void ClockedIn(CSClockEventType type)
        {
            Event(Events.ClockedIn, new Dictionary<string, string>
            {
                { SourceKey, type.ToString() }
            });
        }

        public void BreakStarted()
        {
            Event(Events.BreakStarted);
        }

        public void BreakEnded()
        {
            Event(Events.BreakEnded);
        }

        public void ClockedOut()
        {
            Event(Events.ClockedOut);
        }

        /// <summary>
        /// The view string is sent as given, even when it is null.
        /// </summary>
        public void LowMemory(string view)
        {
            Event(Events.LowMemory, new Dictionary<string, string>
            {
                { ViewKey, view }
            });
        }

        /// <summary>
        /// Latitude and longitude are formatted with ToString under the current culture, so some
        /// locales send a comma as the decimal separator.
        /// </summary>
        public void InvalidLocation(GpsTrakLocation location, string type)
        {
            Event(Events.InvalidGpsTrak, new Dictionary<string, string>
            {
                { "Latitude", location.Latitude.ToString() },
                { "Longitude", location.Longitude.ToString() },
                { "Type", type }
            });
        }

        /// <summary>
        /// A null exception is dropped without reaching the transport; properties, null included,
        /// are passed on as given.
        /// </summary>
        public void HandledException(Exception ex, Dictionary<string, string> properties = null)
        {
            if (ex != null)
            {
                _reportingTransport.Error(ex, properties);
            }
        }

        /// <summary>
        /// Wraps the area in a one-entry dictionary under the key "Area" and reuses the overload
        /// above, so a null exception is still ignored.
        /// </summary>
        public void HandledException(Exception ex, string area)
        {
            HandledException(ex, new Dictionary<string, string>()
            {
                {"Area", area }
            });
        }

        public void SetUserId(string userId)
        {
            _reportingTransport.SetUser(userId);
        }
    }

    /// <summary>
    /// Transport whose three members do nothing.
    /// </summary>
    class EmptyService : IReportingTransport
    {
        void IReportingTransport.Error(Exception ex, IDictionary<string, string> properties)
        {
        }

        void IReportingTransport.Event(string name, IDictionary<string, string> properties)
        {
        }

        void IReportingTransport.SetUser(string userId)
        {
        }
    }
}
