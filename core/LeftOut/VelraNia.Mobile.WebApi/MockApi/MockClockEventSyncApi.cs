/*
 * Imitates the upload side of clock-event sync with completed tasks and no network; arguments such
 * as notifyId are not read. Break posts answer from a MockDataForClockEventApi instance, and
 * clock-event posts stamp ids onto the given models. Attachment and face-capture calls report
 * success every time.
 */
using System;
using VelraNia.Mobile.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockClockEventSyncApi : IClockEventSyncApi
    {
        private readonly MockDataForClockEventApi _mockDataForClockEventApi = new MockDataForClockEventApi();

        public Task<int?> PostGpsTrakLocationAsync(GpsTrakLocationModel locationModel, int clockEventId, string notifyId)
        {
            return Task.FromResult(MockDataForClockEventApi.PostGpsTrackLocationId);
        }

        public async Task<int> PostBreakAsync(BreakModel breakModel, string notifyId)
        {
            // Routes through PostBreaksAsync and takes the value of the first entry. If that
            // dictionary is empty, FirstOrDefault yields a default pair, so the result is 0.
            return (await this.PostBreaksAsync(new []{ breakModel }, notifyId)).FirstOrDefault().Value;
        }

        public Task<int> PostBreakAsyncNone(BreakModel breakModel, string notifyId)
        {
            return Task.FromResult(0);
        }

        public Task<IDictionary<int, int>> PostBreaksDictionary()
        {
            return Task.FromResult(_mockDataForClockEventApi.GetPostBreak);
        }

        /// <summary>
        /// A fresh empty dictionary gives callers a path where no break received a server id.
        /// </summary>
        public Task<IDictionary<int, int>> PostBreaksDictionaryNone()
        {
            return Task.FromResult<IDictionary<int, int>>(new Dictionary<int, int>());
        }

        public Task<IDictionary<int, int>> PostBreaksAsync(IEnumerable<BreakModel> breaks, string notifyId)
        {
            return Task.FromResult(_mockDataForClockEventApi.GetPostBreak);
        }

        public Task<IEnumerable<ClockEventModel>> PostClockEventsAsync(IEnumerable<ClockEventModel> clockEventModels, string notifyId)
        {
            // Random.Next returns a value from 0 up to but not including int.MaxValue, so each
            // stamped id is non-negative.
            Random rnd = new Random();
            var clockEvents = new List<ClockEventModel>();

            foreach (var clockEventModel in clockEventModels)
            {
                // The caller's models are changed in place, so the input objects carry the new ids
                // as well as the returned list.
                clockEventModel.ClockEventId = rnd.Next();
                clockEvents.Add(clockEventModel);
            }

            return Task.FromResult(clockEvents.AsEnumerable());
        }

        public Task<HttpResponseMessage> PostClockEventAttachments(int serverClockEventId, IEnumerable<ClockEventAttachmentModel> attachments, string notifyId)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }

        public Task<HttpResponseMessage> DeleteClockEventAttachment(int serverClockEventId, Guid attachmentId, string notifyId)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }

        public Task<ResponsePackage<bool>> PostFaceCapture(ClockEventFaceAttachmentModel attachment, string notifyId)
        {
            return Task.FromResult(ResponsePackage<bool>.Success(true));
        }
    }
}
