using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public class FeedbackScoreApi : IFeedbackScoreApi
    {
        private const string V2_ROUTE = "api/mobile/v2/feedback";
        private readonly IWebApi _api;

        #region Constructors

        public FeedbackScoreApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task PostFeedbackScore(int Score)
        {
            // This serializes as a single "Score" property and shares its route prefix with
            // FeedbackApi.
            return _api.PostAsync($"{V2_ROUTE}/score", new { Score });
        }
    }
}
