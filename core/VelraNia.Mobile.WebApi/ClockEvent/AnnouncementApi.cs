/*
 * Fetches the current announcement from the v2 mobile route through IWebApi. It reduces the JSON
 * to a tuple of success flag, content URL, click-through URL and skip flag. Only the first element
 * of the Announcements array is read. A null or empty response, a missing field or a parse error
 * yields (false, "", "", false) instead of an exception.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System;

namespace VelraNia.Mobile.WebApi.ClockEvent
{
    public class AnnouncementApi : IAnnouncementApi
    {
        private const string V2_ROUTE = "api/mobile/v2/announcements/getAnnouncements";

        #region Constructor
        private readonly IWebApi _webApi;

        public AnnouncementApi(IWebApi webApi)
        {
            _webApi = webApi;
        }
        #endregion

        public async Task<(bool, string, string, bool)> GetAnnoucement()
        {
              try
              {
                    var response = await _webApi.GetRequestResponse(V2_ROUTE);
                    if (response?.Content == null) return (false, "", "", false);
                    var stringResult = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(stringResult)) return (false, "", "", false);
                    var obj = JObject.Parse(stringResult)["Announcements"];
                    // An empty array prints as "[]", not as an empty string, so it passes this
                    // check. The following obj[0] then throws, and the catch returns the failure
                    // tuple. A missing Announcements key leaves obj null, and that throw is caught
                    // the same way.
                    if (string.IsNullOrEmpty(obj.ToString())) return (false, "", "", false);
                    var jObj = obj[0];
                    var url = jObj["ContentUrl"].Value<string>();
                    var clickThroughUrl = jObj["ClickThroughUrl"].Value<string>();
                    var canSkip = jObj["CanSkip"].Value<bool>();

                    return (true, url, clickThroughUrl, canSkip);
              }catch{}
              return (false, "", "", false);
        }
    }
    
}
