/*
 * Accepts a feedback score and completes at once; the score is discarded.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Feedback
{
    public class MockFeedbackScoreApi : IFeedbackScoreApi
    {
        public Task PostFeedbackScore(int Score)
        {
            return Task.CompletedTask;
        }
    }
}
