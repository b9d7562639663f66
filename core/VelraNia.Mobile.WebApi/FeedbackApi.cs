using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public class FeedbackApi : IFeedbackApi
    {
        private const string V2_ROUTE = "api/mobile/v2/feedback";
        private readonly IWebApi _api;

        #region Constructors

        public FeedbackApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task PostFeedback(string message, byte feedbackMessageType)
        {
            // The anonymous type is serialized with its property names as written: Message and
            // FeedbackMessageType.
            return _api.PostAsync($"{V2_ROUTE}/post", new { Message = message, FeedbackMessageType = feedbackMessageType });
        }
    }
}
