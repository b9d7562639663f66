/*
 * Decides whether a survey is needed when a clock event ends, and gathers attestation responses
 * for a clock-out or for a switch, optionally to a job id.
 */
using System.Dynamic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attestation
{
    public interface IQuestionPresenter
    {
        bool IsSurveyRequiredOnClockOut(ClockEvent clockEvent);

        Task<AttestationSummary> GetResponsesForClockOut(ClockEvent endingClockEvent);

        Task<AttestationSummary> GetResponsesForSwitch(ClockEvent endingClockEvent, int? jobIdToSwitchTo = null);
    }
}
