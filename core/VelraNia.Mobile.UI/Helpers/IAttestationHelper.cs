/*
 * Asynchronously gathers responses for a ClockEvent at clock out or at a switch, with a switch
 * overload that also takes a job id; each returns a bool.
 */
using VelraNia.Mobile.Domain;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Helpers
{
    public interface IAttestationHelper
    {
        Task<bool> GetResponsesForClockOut(ClockEvent ce);
        Task<bool> GetResponsesForSwitch(ClockEvent ce, int jobId);
        Task<bool> GetResponsesForSwitch(ClockEvent ce);
    }
}
