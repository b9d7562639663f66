/*
 * Returns a new 200 OK HttpResponseMessage on each call, which MockFeedbackApi wraps.
 */
using System.Net;
using System.Net.Http;

namespace VelraNia.Mobile.WebApi.MockApi
{
    internal static class MockDataForFeedbackApi
    {
        public static HttpResponseMessage GetPostFeedback() => new HttpResponseMessage(HttpStatusCode.OK);
    }
}
