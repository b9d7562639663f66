using VelraNia.Mobile.Domain.Attestation;

namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// Descrbes a question to be displayed in the UI.
    /// </summary>
    public class UIQuestion
    {
        /// <summary>
        /// The question id from the service.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The text of the question to be shown in the UI.
        /// </summary>
        public string QuestionText { get; set; }

        /// <summary>
        /// The <see cref="ResponseType"/> instance that describes the type of question.
        /// </summary>
        public ResponseType ResponseType { get; set; }

        /// <summary>
        /// A value denoting if a response is required to the question before the user can proceed.
        /// </summary>
        public bool IsResponseRequired { get; set; }

        /// <summary>
        /// A value denoting the order of this question within a set of questions to be displayed in the UI.
        /// </summary>
        public int Ordinal { get; set; }

        /// <summary>
        /// The list of items to be choice.
        /// Only applicable to types such as <see cref="ResponseType.SingleSelectList"/> and <see cref="ResponseType.SingleSelectDropDown"/>
        /// </summary>
        public SingleSelectItem[] Items { get; set; }

        /// <summary>
        /// Indicates if this question was viewed by the user.
        /// </summary>
        public bool HasBeenViewed { get; set; }


        /// <summary>
        /// HasBeenViewed is not set here, so it starts false. The ordinal comes before isRequired,
        /// and since they are an int and a bool, swapping them will not compile.
        /// </summary>
        public UIQuestion(int id, string text, ResponseType responseType, int ordinal, bool isRequired, SingleSelectItem[] items = null)
        {
            Id = id;
            QuestionText = text;
            ResponseType = responseType;
            Ordinal = ordinal;
            IsResponseRequired = isRequired;
            // A null item list becomes an empty array for every response type, including free
            // text, so callers can iterate without checks.
            Items = items ?? new SingleSelectItem[] { };
        }
    }
}
