using System;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// The parameters for a question view.
    /// </summary>
    public class QuestionViewParams
    {
        /// <summary>
        /// The question to display on the view.
        /// </summary>
        public UIQuestion Question { get; }

        /// <summary>
        /// The current response to associacte with the view.
        /// </summary>
        public UserResponse CurrentResponse { get; }

        /// <summary>
        /// The observer to signal upon completion of the question.
        /// </summary>
        public IObserver<UserResponse> Observer { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionViewParams"/> class.
        /// </summary>
        /// <param name="question">
        /// The question to display on the view.
        /// </param>
        /// <param name="response">
        /// The current response to associacte with the view.
        /// </param>
        /// <param name="observer">
        /// The observer to signal upon completion of the question.
        /// </param>
        public QuestionViewParams(UIQuestion question, UserResponse response, IObserver<UserResponse> observer)
        {
            // Unlike the container parameters, a single question view reports one response at a
            // time through an observer instead of a dataflow target.
            Question = question;
            // This is the response the view starts from.
            CurrentResponse = response;
            Observer = observer;
        }
    }
}
