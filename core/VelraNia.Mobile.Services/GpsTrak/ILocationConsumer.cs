/*
 * Declares a source of TPL Dataflow propagator blocks that take GpsTrakLocation values in and pass
 * GpsTrakLocation values out.
 */
using System.Threading.Tasks.Dataflow;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile.Services.GpsTrak
{
    public interface IGpsTrakLocationConsumer
    {
        IPropagatorBlock<GpsTrakLocation, GpsTrakLocation> GetTarget(int maxTime = 30);
    }
}
