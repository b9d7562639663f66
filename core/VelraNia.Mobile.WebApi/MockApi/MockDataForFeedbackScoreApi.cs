/*
 * Returns a new 200 OK HttpResponseMessage on each call, which MockFeedbackScoreApi wraps.
 */
using System.Net;
using System.Net.Http;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public static class MockDataForFeedbackScoreApi
    {
        public static HttpResponseMessage PostFeedbackScore() => new HttpResponseMessage(HttpStatusCode.OK);
    }
}
