/*
 * Implements IFeedbackScoreApi by ignoring the score and returning an already-completed 200 OK
 * response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockFeedbackScoreApi : IFeedbackScoreApi
    {
        public Task<HttpResponseMessage> PostFeedbackScore(int score) => Task.FromResult(MockDataForFeedbackScoreApi.PostFeedbackScore());
    }
}
