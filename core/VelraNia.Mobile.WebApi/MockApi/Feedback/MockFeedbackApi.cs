/*
 * Accepts feedback and completes at once, discarding both the message and its type.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Feedback
{
    public class MockFeedbackApi : IFeedbackApi
    {
        public Task PostFeedback(string message, byte feedbackMessageType)
        {
            return Task.CompletedTask;
        }
    }
}
