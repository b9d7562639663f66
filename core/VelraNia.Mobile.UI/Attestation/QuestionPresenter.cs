using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace VelraNia.Mobile.UI.Attestation
{
    /// <summary>
    /// The orchestrator for Attestation presentation.
    /// </summary>
    public abstract class QuestionPresenter : IQuestionPresenter
    {
        private readonly IAttestationService _attestationService;
        private readonly IDomainMapper<SurveyQuestion, UIQuestion> _questionDomainMapper;
        private readonly IDomainMapper<Response, UserResponse> _responseDomainMapper;
        private readonly IKeyValueStore _keyValueStore;

        /// <summary>
        /// The set of views to be used for the Attestation presentation.
        /// </summary>
        protected readonly IViewFactory ViewFactory;
        
        protected QuestionPresenter(IAttestationService attService, IDomainMapper<SurveyQuestion, UIQuestion> questionMapper, IDomainMapper<Response, UserResponse> responseMapper, IViewFactory viewFactory, IKeyValueStore kvs)
        {
            _attestationService = attService;
            _questionDomainMapper = questionMapper;
            _responseDomainMapper = responseMapper;
            ViewFactory = viewFactory;
            _keyValueStore = kvs;
        }

        /// <summary>
        /// Determines if a survey question is required by the server when
        /// a user is clocking out.
        /// </summary>
        /// <param name="clockEvent">
        /// The <see cref="ClockEvent"/> that is being editted by the user.  This is
        /// used to determine the location information associated with the call.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if a survey question is required; <see langword="false"/> otherwise.
        /// </returns>
        public bool IsSurveyRequiredOnClockOut(ClockEvent clockEvent)
        {
            if (clockEvent == null)
                throw new ArgumentNullException(nameof(clockEvent));

            // A null or empty question list means no survey. GetResponsesForClockOut fetches the
            // list again on its own.
            return !_attestationService.GetQuestions(clockEvent, switching: false).IsNullOrEmpty();
        }

        /// <summary>
        /// Presents the view(s) necessary to collect sufficient responses to questions as dictated
        /// by the server.
        /// </summary>
        /// <param name="endingClockEvent">
        /// The <see cref="ClockEvent"/> that is being editted by the user.  This is
        /// used to determine the location information associated with the call.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.  This value is the <see cref="AttestationSummary"/> instance
        /// produced by the UI driving the command.
        /// </returns>
        public async Task<AttestationSummary> GetResponsesForClockOut(ClockEvent endingClockEvent)
        {
            if (endingClockEvent == null)
                throw new ArgumentNullException(nameof(endingClockEvent));

            var questions = _attestationService.GetQuestions(endingClockEvent, switching: false);

            return await GetResponsesFromPresentation(endingClockEvent, questions, switching: false);
        }

        /// <summary>
        /// Presents the view(s) necessary to collect sufficient responses to questions as dictated
        /// by the server.
        /// </summary>
        /// <param name="endingClockEvent">
        /// The <see cref="ClockEvent"/> that is being editted by the user.  This is
        /// used to determine the location information associated with the call.
        /// </param>
        /// <param name="jobIdToSwitchTo">
        /// The Id of a server Job to switch to.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.  This value is the <see cref="AttestationSummary"/> instance
        /// produced by the UI driving the command.
        /// </returns>
        public async Task<AttestationSummary> GetResponsesForSwitch(ClockEvent endingClockEvent, int? jobIdToSwitchTo = null)
        {
            if (endingClockEvent == null)
                throw new ArgumentNullException(nameof(endingClockEvent));

            //Return no-op if attempting to switch to the same job...
            if (jobIdToSwitchTo.HasValue && jobIdToSwitchTo.Value == endingClockEvent.JobId)
            {
                return AttestationSummary.FromNoOp(endingClockEvent.LocalId);
            }

            var questions = _attestationService.GetQuestions(endingClockEvent, switching: true);

            return await GetResponsesFromPresentation(endingClockEvent, questions, switching: true);
        }

        private async Task<bool> RunFirstTimeView(ClockEvent endingClockEvent, ITargetBlock<IEnumerable<UserResponse>> target)
        {
            var employeeId = endingClockEvent.EmployeeId;
            // There is one flag per employee, so another employee on the same device still sees
            // the first-time view.
            var key = $"attestation:established_users:{employeeId}";
            var hasPreviouslyBeenDiagnosed = _keyValueStore.GetBoolean(key);

            // TrySetResult keeps the first tap, and later taps on either button are ignored.
            var tcs = new TaskCompletionSource<bool>();
            if (!hasPreviouslyBeenDiagnosed)
            {
                var view = ViewFactory.GetView<IFirstTimeView>();

                view.ContinueTap.Subscribe(s => { tcs.TrySetResult(true); });
                view.CancelTap.Subscribe(s => { tcs.TrySetResult(false); });

                // The flag is stored before the user chooses, so cancelling still counts as having
                // seen the view.
                _keyValueStore.Set(key, true);

                PresentFirstTimeView(view, target);
                // Waits for Continue (true) or Cancel (false). The view is dismissed either way.
                var result = await tcs.Task;
                DismissFirstTimeView();

                return result;
            }
            // Users already flagged skip the view and proceed.
            return true;
        }

        private async Task<AttestationSummary> GetResponsesFromPresentation(ClockEvent endingClockEvent, IEnumerable<SurveyQuestion> questions, bool switching)
        {
            if (questions.IsNullOrEmpty())
            {
                //There are no questions; automatically succeed...
                return AttestationSummary.FromNoOp(endingClockEvent.LocalId);
            }

            //Get a propagated block for our target with transformed output...
            var pBlock = GetPropagatedBlock();

            //Run first time view...
            if(!(await RunFirstTimeView(endingClockEvent, pBlock)))
            {
                //The user cancelled the first time view; consider the function cancelled...
                return AttestationSummary.FromCancellation(endingClockEvent.LocalId);
            }

            //Map to UIQuestions...
            var uiQuestions = questions.Select(_questionDomainMapper.MapToModel);

            //Present the view...
            PresentAttestationView(target: pBlock, questions: uiQuestions, switching: switching);

            //Get the results and hide the view...
            var result = await GetResultFromTarget(endingClockEvent.LocalId, pBlock);
            // Dismissed on every outcome: completion, fault or cancellation.
            DismissAttestationView();

            return result;
        }

        private async Task<AttestationSummary> GetResultFromTarget(int localClockEventId, IPropagatorBlock<IEnumerable<UserResponse>, IEnumerable<Response>> pBlock)
        {
            AttestationSummary summary = null;
            // OutputAvailableAsync returns false once the block completes without output,
            // including when it faults, so the fault check follows.
            if (await pBlock.OutputAvailableAsync())
            {
                //We have a response...
                var response = await pBlock.ReceiveAsync();
                // The response is the mapped domain list produced by the transform block.
                summary = AttestationSummary.FromCompletion(localClockEventId, response);
            }
            else if (pBlock.Completion.IsFaulted)
            {
                //The targeted view experienced an error...
                summary = AttestationSummary.FromFault(localClockEventId, pBlock.Completion.Exception);
            }
            else
            {
                //No response recorded, meaning user cancellation...
                summary = AttestationSummary.FromCancellation(localClockEventId);
            }

            return summary;
        }

        /// <summary>
        /// Creates a block that accepts a single set of user responses and transforms them into domain responses.
        /// </summary>
        /// <returns>The encapsulated propagator block.</returns>
        private IPropagatorBlock<IEnumerable<UserResponse>, IEnumerable<Response>> GetPropagatedBlock()
        {
            // WriteOnceBlock keeps only the first posted set and declines later ones. The identity
            // clone hands the same reference on.
            var destination = new WriteOnceBlock<IEnumerable<UserResponse>>(ur => ur);
            // A null response set maps to an empty list rather than failing.
            var transform = new TransformBlock<IEnumerable<UserResponse>, IEnumerable<Response>>(userResponses =>
            userResponses.EmptyIfNull().Select(_responseDomainMapper.MapToEntity));
            // PropagateCompletion carries Complete or Fault from the write-once block to the
            // transform, which lets OutputAvailableAsync return. MaxMessages = 1 unlinks the
            // blocks after the single message.
            destination.LinkTo(transform, new DataflowLinkOptions { PropagateCompletion = true, MaxMessages = 1 });

            // Posts go into the write-once block and reads come from the transform, all through
            // one block.
            return DataflowBlock.Encapsulate(destination, transform);
        }

        /// <summary>
        /// Presents the UI necessary to attest the collection of <see cref="SurveyQuestion"/> instances.
        /// </summary>
        /// <param name="target">The <see cref="ITargetBlock{IEnumerable{UserResponse}}"/> instance that should be fed results.</param>
        /// <param name="questions">The collection of <see cref="UIQuestion"/> to answer.</param>
        /// <param name="switching">A <see cref="Boolean"/> value denoting if this is part of job switching.</param>
        protected abstract void PresentAttestationView(ITargetBlock<IEnumerable<UserResponse>> target, IEnumerable<UIQuestion> questions, bool switching);
        protected abstract void DismissAttestationView();

        protected abstract void PresentFirstTimeView(IFirstTimeView view, ITargetBlock<IEnumerable<UserResponse>> target);
        protected abstract void DismissFirstTimeView();
    }
}
