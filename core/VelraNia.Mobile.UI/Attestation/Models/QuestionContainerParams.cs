using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;

namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// The container parameters for a question view.
    /// </summary>
    public class QuestionContainerParams
    {
        /// <summary>
        /// The target to signal as results are supplied by the user.
        /// </summary>
        public ITargetBlock<IEnumerable<UserResponse>> Target { get; }

        /// <summary>
        /// The questions to display on the view.
        /// </summary>
        public IEnumerable<UIQuestion> Questions { get; }

        /// <summary>
        /// Determines if the context is for a "switch" or not.
        /// </summary>
        public bool Switching { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionContainerParams"/> class.
        /// </summary>
        /// <param name="target">
        /// The target to signal as results are supplied by the user.
        /// </param>
        /// <param name="questions">
        /// The questions to display on the view.
        /// </param>
        /// <param name="switching">
        /// Determines if the context is for a "switch" or not.
        /// </param>
        public QuestionContainerParams(ITargetBlock<IEnumerable<UserResponse>> target, IEnumerable<UIQuestion> questions, bool switching)
        {
            // The target receives whole batches of responses, one sequence per post, rather than
            // single answers.
            Target = target;
            // The questions are stored as given and are neither copied nor sorted here.
            Questions = questions;
            Switching = switching;
        }
    }
}
