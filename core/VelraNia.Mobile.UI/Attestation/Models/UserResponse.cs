namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// Describes a response given by a user.
    /// </summary>
    public class UserResponse
    {
        /// <summary>
        /// The id of the question to which the response bleongs.  This is supplied by the server.
        /// </summary>
        public int QuestionId { get; }

        /// <summary>
        /// Denotes the id of a choice if the answer came from choosing something from a provided list.
        /// </summary>
        public int? ChoiceId { get; }

        /// <summary>
        /// The answered text for a question.  May be the available values of the choice for list-type questions,
        /// free-form answers for FreeFormText questions, or null.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Denotes the <see cref="ResponseStatus"/> of the question.
        /// </summary>
        public ResponseStatus Status { get; }

        /// <summary>
        /// Denotes the <see cref="ResponseState"/> of the question.
        /// </summary>
        public ResponseState State { get; }

        public enum ResponseStatus
        {
            Answered,
            Unanswered
        }

        public enum ResponseState
        {
            Unsatisfied,
            Satisfied
        }

        /// <summary>
        /// No consistency is enforced between status and state; any combination can be built here.
        /// </summary>
        public UserResponse(int questionId, int? choiceId, string text, ResponseStatus status, ResponseState state)
        {
            QuestionId = questionId;
            ChoiceId = choiceId;
            Text = text;
            Status = status;
            State = state;
        }

        public static UserResponse GetEmptyResponse(UIQuestion question)
        {
            // An unanswered required question starts Unsatisfied, while an optional one starts
            // Satisfied. For example, an optional question gives (Unanswered, Satisfied), so
            // skipping it does not hold the user back.
            return new UserResponse(question.Id, null, null, ResponseStatus.Unanswered, question.IsResponseRequired ? ResponseState.Unsatisfied : ResponseState.Satisfied);
        }
    }
}
