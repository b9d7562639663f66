/*
 * Writes reports to a Serilog logger instead of a remote service: errors go out at Error level
 * with the exception, and events and user ids go out at Information level.
 */
using VelraNia.Mobile.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Core.Reporting
{
    public class LocalLoggingReportingTransport : IReportingTransport
    {
        readonly ILogger _logger;
        public LocalLoggingReportingTransport(ILogger logger)
        {
            _logger = logger;
        }

        void IReportingTransport.Error(Exception ex, IDictionary<string, string> properties)
        {
            _logger.Error(ex, "App Error");
        }

        void IReportingTransport.Event(string name, IDictionary<string, string> properties)
        {
            // The @ prefix makes Serilog destructure the dictionary, so its keys and values are
            // logged as structured data rather than as the type name.
            _logger.Information("EventName: {name}, Properties: {@props}", name, properties);
        }

        void IReportingTransport.SetUser(string userId)
        {
            _logger.Information("User: {userId}", userId);
        }
    }
}
