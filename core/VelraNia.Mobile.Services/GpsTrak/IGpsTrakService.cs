using System.Reactive.Subjects;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile.Services.GpsTrak
{
    public interface IGpsTrakService
    {
        /// <summary>
        /// A Subject passes each position only to current subscribers; a later subscriber misses
        /// earlier ones.
        /// </summary>
        Subject<GpsTrakLocation> PostedPositions { get; }

        bool ShouldBeTracking { get; set; }
    }
}
