/*
 * Exposes location availability both as current booleans and as observable streams, plus a
 * location feed and one-shot lookups.
 */
using VelraNia.Mobile.Domain.GpsTrak;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Native
{
    public interface ILocationService
    {
        bool CurrentlyEnabled { get; }
        bool Permitted { get; }

        IObservable<bool> Enabled { get; }
        IObservable<GpsTrakLocation> Locations { get; }

        /// <summary>
        /// When no argument is passed, the timeout is 30 seconds.
        /// </summary>
        Task<GpsTrakLocation> GetPresentLocation(int timeoutInSeconds = 30);
        Task<GpsTrakLocation> GetLastLocation();
    }
}
