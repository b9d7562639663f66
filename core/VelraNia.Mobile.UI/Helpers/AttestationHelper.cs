/*
 * Runs the attestation question flow before a clock-out or a job switch and decides whether the
 * clock action may go ahead. Each public method asks the question presenter for an attestation
 * summary for the given clock event, then passes it to one shared step that reads the flow result.
 * A cancelled flow stops the action, and a faulted one is reported but lets the action continue.
 * Any other result has its responses bound to the clock event through the time clock.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.TimeTracking;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Helpers
{
    public class AttestationHelper : IAttestationHelper
    {
        private readonly IQuestionPresenter _questionPresenter;
        private readonly IReportingService _reportingService;
        private readonly ITimeClock _timeClock;

        public AttestationHelper(IQuestionPresenter questionPresenter, IReportingService reporting, ITimeClock timeClock)
        {
            _questionPresenter = questionPresenter;
            _reportingService = reporting;
            _timeClock = timeClock;
        }
        
        public async Task<bool> GetResponsesForClockOut(ClockEvent ce)
        {
            var attestationSummary = await _questionPresenter.GetResponsesForClockOut(ce);
            return await CompleteProcessFlow(ce, attestationSummary);
        }

        /// <summary>
        /// This switch variant passes the target job id to the presenter; the overload below gives
        /// the presenter only the clock event.
        /// </summary>
        public async Task<bool> GetResponsesForSwitch(ClockEvent ce, int jobId)
        {
            var attestationSummary = await _questionPresenter.GetResponsesForSwitch(ce, jobId);
            return await CompleteProcessFlow(ce, attestationSummary);
        }
        
        public async Task<bool> GetResponsesForSwitch(ClockEvent ce)
        {
            var attestationSummary = await _questionPresenter.GetResponsesForSwitch(ce);
            return await CompleteProcessFlow(ce, attestationSummary);
        }

        /// <summary>
        /// Returns false only for Cancelled. For Faulted, the exception is reported and true is
        /// returned without binding any responses, so a failure in the question flow does not block
        /// the clock action.
        /// </summary>
        private async Task<bool> CompleteProcessFlow(ClockEvent ce, AttestationSummary summary)
        {
            if (summary.Result == AttestationSummary.FlowResult.Cancelled)
            {
                return false;    
            }
            if (summary.Result == AttestationSummary.FlowResult.Faulted)
            {
                _reportingService.HandledException(summary.Exception);
                return true;
            }            
            // Binding runs only after both checks, so responses are attached just for results that
            // are neither cancelled nor faulted.
            await _timeClock.BindAttestionResponses(ce, summary);
            return true;
        }
    }
}
