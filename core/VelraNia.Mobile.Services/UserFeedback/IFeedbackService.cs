/*
 * Declares reading and storing the Feedback record and deciding whether to ask for feedback.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.UserFeedback
{
    public interface IFeedbackService
    {
        Feedback GetFeedback();
        void SetFeedback(Feedback feedback);
        bool ShouldAskFeedback();
    }
}
