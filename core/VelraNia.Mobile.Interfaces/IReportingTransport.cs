using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Interfaces
{
    public interface IReportingTransport
    {
        void Error(Exception ex, IDictionary<string, string> properties);

        void Event(string name, IDictionary<string, string> properties);

        /// <summary>
        /// Sets the user for later Error and Event reports.
        /// </summary>
        void SetUser(string userId);
    }
}
