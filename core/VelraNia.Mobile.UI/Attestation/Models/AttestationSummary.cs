using VelraNia.Mobile.Domain.Attestation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// Denotes information about the result of an Attestation flow.
    /// </summary>
    public class AttestationSummary : IEnumerable<Response>
    {
        /// <summary>
        /// Stored as passed, not copied, so a lazy sequence is evaluated again on every enumeration
        /// of the summary.
        /// </summary>
        private readonly IEnumerable<Response> _responses;

        /// <summary>
        /// Indicates the local clock event Id associated with the attestation request.
        /// </summary>
        public int LocalClockEventId { get; }

        /// <summary>
        /// The result of the attestation flow.
        /// </summary>
        public FlowResult Result { get; }

        /// <summary>
        /// The exception that occured during the attestation flow.  Populated only when <see cref="Result"/>
        /// is <see cref="FlowResult.Faulted"/>.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Denotes the result of the attestion flow.
        /// </summary>
        public enum FlowResult
        {
            /// <summary>
            /// The responses were submitted by the user.
            /// </summary>
            Completed,

            /// <summary>
            /// The user cancelled attestation.
            /// </summary>
            Cancelled,

            /// <summary>
            /// An error occurred during attestation.
            /// </summary>
            Faulted,

            /// <summary>
            /// No attestation was needed.
            /// </summary>
            NoOp
        }

        /// <summary>
        /// Private so that only the factories build instances, which keeps Exception null for every
        /// result except Faulted.
        /// </summary>
        private AttestationSummary(int localClockEventId, FlowResult result, Exception exception, IEnumerable<Response> responses)
        {
            LocalClockEventId = localClockEventId;
            Result = result;
            Exception = exception;
            _responses = responses;
        }

        /// <summary>
        /// Creates a new <see cref="AttestationSummary"/> from successful completion.
        /// </summary>
        /// <param name="localClockEventId">The local id of the <see cref="ClockEvent"/> the attestation is for.</param>
        /// <param name="responses">The collection of user responses.</param>
        /// <returns>An <see cref="AttestationSummary"/> instance.</returns>
        public static AttestationSummary FromCompletion(int localClockEventId, IEnumerable<Response> responses)
        {
            // A null sequence is kept as is and only fails once the summary is enumerated.
            return new AttestationSummary(localClockEventId, FlowResult.Completed, null, responses);
        }

        /// <summary>
        /// Creates a new <see cref="AttestationSummary"/> from user cancellation.
        /// </summary>
        /// <param name="localClockEventId">The local id of the <see cref="ClockEvent"/> the attestation is for.</param>
        /// <returns>An <see cref="AttestationSummary"/> instance.</returns>
        public static AttestationSummary FromCancellation(int localClockEventId)
        {
            // Results other than Completed carry an empty sequence, so callers can always
            // enumerate without a null check.
            return new AttestationSummary(localClockEventId, FlowResult.Cancelled, null, Enumerable.Empty<Response>());
        }

        /// <summary>
        /// Creates a new <see cref="AttestationSummary"/> from failure.
        /// </summary>
        /// <param name="localClockEventId">The local id of the <see cref="ClockEvent"/> the attestation is for.</param>
        /// <returns>An <see cref="AttestationSummary"/> instance.</returns>
        public static AttestationSummary FromFault(int localClockEventId, Exception exception)
        {
            // The exception is kept unchanged, and the responses are empty even if the user had
            // answered some questions.
            return new AttestationSummary(localClockEventId, FlowResult.Faulted, exception, Enumerable.Empty<Response>());
        }

        /// <summary>
        /// Creates a new <see cref="AttestationSummary"/> from a NoOp.
        /// </summary>
        /// <param name="localClockEventId">The local id of the <see cref="ClockEvent"/> the attestation is for.</param>
        /// <returns>An <see cref="AttestationSummary"/> instance.</returns>
        public static AttestationSummary FromNoOp(int localClockEventId)
        {
            return new AttestationSummary(localClockEventId, FlowResult.NoOp, null, Enumerable.Empty<Response>());
        }

        /// <summary>
        /// Enumerating the summary yields the user responses, and that sequence is empty for every
        /// result except Completed.
        /// </summary>
        public IEnumerator<Response> GetEnumerator()
        {
            return _responses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _responses.GetEnumerator();
        }
    }
}
