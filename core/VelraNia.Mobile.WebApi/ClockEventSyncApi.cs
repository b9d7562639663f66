/*
 * Uploads locally recorded time data to the v2 sync route: breaks, clock events, GPS locations,
 * device clock changes, attachments and face captures. Single-item methods wrap the item in a
 * one-element array, reuse the batch method, and then unpack the first result. Most routes gain an
 * optional notifyId query parameter through GetNotifyIdRoute. The GPS route builds that parameter
 * inline, and the device-clock-change route sends none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using Newtonsoft.Json;

namespace VelraNia.Mobile.WebApi
{
    using GpsTrakLocationModel = VelraNia.Mobile.Models.GpsTrakLocationModel;

    public class ClockEventSyncApi : IClockEventSyncApi
    {
        private const string V2_ROUTE = "api/mobile/v2/sync/clockevents";
        private readonly IWebApi _api;

        #region Constructors

        public ClockEventSyncApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        #region Break Methods

        /// <summary>
        /// Post a Break to the server
        /// </summary>
        /// <param name="breakModel">Break data</param>
        /// <param name="notifyId">Notification id associated with event</param>
        /// <returns>Created break id</returns>
        public async Task<int> PostBreakAsync(BreakModel breakModel, string notifyId)
        {
            // The single break goes through the batch endpoint, whose reply maps local break ids
            // to server ids. With one break the dictionary holds at most one pair, so {5: 812}
            // yields 812, and an empty reply yields 0.
            var response = await PostBreaksAsync(new[] { breakModel }, notifyId);
            return response.Count > 0 ? response.FirstOrDefault().Value : 0;
        }

        /// <summary>
        /// Post a list of Breaks to the server
        /// </summary>
        /// <param name="breaks">Breaks to post</param>
        /// <param name="notifyId">Notification id associated with event</param>
        /// <returns>Id mapping of internal break ids to server ids</returns>
        public Task<IDictionary<int, int>> PostBreaksAsync(IEnumerable<BreakModel> breaks, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/post/breaks", notifyId);
            return _api.PostAsync<IDictionary<int, int>>(route, breaks);
        }

        #endregion

        #region ClockEvent Methods

        public async Task<ClockEventModel> PostClockEventAsync(ClockEventModel clockEventModel, string notifyId)
        {
            // Reuses the batch call with a one-element array; FirstOrDefault returns null when the
            // server replies with an empty list.
            var response = await PostClockEventsAsync(new[] { clockEventModel }, notifyId);
            return response.FirstOrDefault();
        }

        public Task<IEnumerable<ClockEventModel>> PostClockEventsAsync(IEnumerable<ClockEventModel> clockEventModels, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/post/clockevents", notifyId);
            return _api.PostAsync<IEnumerable<ClockEventModel>>(route, clockEventModels);
        }

        #endregion

        #region GpsTrak Methods

        public Task<int?> PostGpsTrakLocationAsync(GpsTrakLocationModel locationModel, int clockEventId, string notifyId)
        {
            // Unlike the routes built by GetNotifyIdRoute, notifyId is interpolated here as given,
            // without escaping. A null notifyId therefore produces an empty notifyId= parameter
            // instead of omitting it.
            return _api.PostAsync<int?>($"{V2_ROUTE}/post/gpstrak/{clockEventId}?notifyId={notifyId}", locationModel);
        }

        #endregion

        #region Device Clock Change Methods

        public Task PostDeviceClockChanges(IEnumerable<DeviceClockChangeModel> changes)
        {
            return _api.PostAsync($"{V2_ROUTE}/post/deviceclockchanges", changes);
        }

        #endregion

        #region Attachments

        public Task PostClockEventAttachment(ClockEventAttachmentModel attachment, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/post/attachment", notifyId);
            return _api.PostAsync(route, attachment);
        }

        /// <summary>
        /// The path carries the server-side clock event id, so the clock event has to have been
        /// uploaded already and assigned that id.
        /// </summary>
        public Task PostClockEventAttachments(int serverClockEventId, IEnumerable<ClockEventAttachmentModel> attachments, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/post/attachments/{serverClockEventId}", notifyId);
            return _api.PostAsync(route, attachments);
        }

        public Task DeleteClockEventAttachment(int serverClockEventId, Guid attachmentId, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/delete/clockevent/{serverClockEventId}/attachment/{attachmentId}", notifyId);
            return _api.DeleteAsync(route);
        }

        #endregion

        #region FaceCapture Attachments

        /// <summary>
        /// Uses Post rather than PostAsync, so the bool result comes back inside a ResponsePackage
        /// that also carries the success flag.
        /// </summary>
        public Task<ResponsePackage<bool>> PostFaceCapture(ClockEventFaceAttachmentModel attachment, string notifyId)
        {
            var route = GetNotifyIdRoute($"{V2_ROUTE}/post/facecapture", notifyId);
            return _api.Post<bool>(route, attachment);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null notifyId leaves the route unchanged. Any other value is percent-encoded and
        /// appended as a query parameter, so "a b" becomes ?notifyId=a%20b.
        /// </summary>
        private string GetNotifyIdRoute(string route, string notifyId)
        {
            return notifyId == null ? route : $"{route}?notifyId={Uri.EscapeDataString(notifyId)}";
        }

        #endregion
    }
}
