/*
 * Sends error reports, analytics events and the user id to App Center through its Crashes and
 * Analytics services. The constructor starts the SDK, so App Center is running before this
 * transport can pass anything on.
 */
using VelraNia.Mobile.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Core.Reporting
{
    internal class AppCenterReportingTransport : IReportingTransport
    {
        public AppCenterReportingTransport(string appCenterKey)
        {
            var types = new[] { typeof(Analytics), typeof(Crashes) };
            // Both service types are started under the one key, which turns on crash and event
            // tracking together.
            AppCenter.Start(appCenterKey, types);
        }
        void IReportingTransport.Error(Exception ex, IDictionary<string, string> properties)
        {
            Crashes.TrackError(ex, properties);
        }

        void IReportingTransport.Event(string name, IDictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);
        }

        void IReportingTransport.SetUser(string userId)
        {
            AppCenter.SetUserId(userId);
        }
    }
}
