/*
 * Implements IFeedbackApi by ignoring the message and type and returning an already-completed 200
 * OK response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockFeedbackApi : IFeedbackApi
    {
        public Task<HttpResponseMessage> PostFeedback(string message, byte feedbackMessageType) => Task.FromResult(MockDataForFeedbackApi.GetPostFeedback());
    }
}
