/*
 * Turns app milestones such as clocking in and out, breaks, low memory and rejected GPS fixes into
 * named events with string property maps, and forwards them, along with handled errors, to an
 * injected reporting transport. Each helper builds its name and properties and then goes through
 * the Event or HandledException overloads, which call the transport along with SetUserId.
 */
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Interfaces;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile
{
    public class ReportingService : IReportingService
    {
        private readonly IReportingTransport _reportingTransport;

        public ReportingService(IReportingTransport reportingTransport)
        {
            _reportingTransport = reportingTransport;
        }

        /// <summary>
        /// Events without properties pass null to the transport rather than an empty map.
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
        /// The byte source becomes its decimal text, so a type of 2 is sent as "2", and the flag is
        /// reported as "online" or "offline".
        /// </summary>
        public void ClockedIn(byte type, bool networkState)
        {
            Event("Clocked In",
                new Dictionary<string, string>
                {
                    { "Source", type.ToString() },
                    { "Network Status", networkState ? "online" : "offline" }
                });
        }

        public void BreakStarted()
        {
            Event("Break Started");
        }

        public void BreakEnded()
        {
            Event("Break Ended");
        }

        public void ClockedOut()
        {
            Event("Clocked Out");
        }

        public void LowMemory(string view)
        {
            Event("Low Memory",
                new Dictionary<string, string>
                {
                    { "View", view }
                });
        }

        public void InvalidLocation(GpsTrakLocation location, string type)
        {
            Event("Invalid GpsTrak",
                new Dictionary<string, string>
                {
                    { "Latitude", location.Latitude.ToString() },
                    { "Longitude", location.Longitude.ToString() },
                    { "Type", type }
                });
        }

        /// <summary>
        /// A null exception is dropped silently instead of reaching the transport.
        /// </summary>
        public void HandledException(Exception ex, Dictionary<string, string> properties = null)
        {
            if (ex != null) {
                _reportingTransport.Error(ex, properties);
            }
        }

        public void HandledException(Exception ex, string area)
        {
            HandledException(ex, new Dictionary<string, string> { { "Area", area } });
        }

        /// <summary>
        /// Null or empty messages send nothing; otherwise the text is wrapped in a new,
        /// never-thrown Exception, so the report carries no stack trace.
        /// </summary>
        public void HandledException(string message, Dictionary<string, string> properties = null)
        {
            if (!string.IsNullOrEmpty(message)) {
                HandledException(new Exception(message), properties);
            }
        }

        public void SetUserId(string userId)
        {
            _reportingTransport.SetUser(userId);
        }
    }
}
