/*
 * Holds one answer string, set once in the constructor and read-only afterward.
 */
namespace VelraNia.Mobile.UI.Attestation.Models
{
    public class TextAnswerViewParams
    {
        public string CurrentAnswer { get;  }

        public TextAnswerViewParams(string currentAnswer)
        {
            CurrentAnswer = currentAnswer;
        }
    }
}
