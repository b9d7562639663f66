/*
 * Declares analytics reporting: named events with optional string properties, clock and break
 * milestones, low memory, invalid GPS locations, handled exceptions and the user id. The three
 * HandledException overloads take an exception with properties, an exception with an area, or a
 * plain message.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile
{
    public interface IReportingService
    {
        void Event(string eventName);
        void Event(string eventName, Dictionary<string, string> properties);
        void ClockedIn(byte type, bool networkState = true);
        void BreakStarted();
        void BreakEnded();
        void ClockedOut();
        void LowMemory(string view);
        void InvalidLocation(GpsTrakLocation location, string type);
        void HandledException(Exception ex, Dictionary<string, string> properties = null);
        void HandledException(Exception ex, string area);
        void HandledException(string message, Dictionary<string, string> properties = null);
        void SetUserId(string userId);
    }
}
