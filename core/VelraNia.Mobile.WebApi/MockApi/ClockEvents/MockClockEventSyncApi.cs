/*
 * Implements IClockEventSyncApi without any network call. Attachment, device clock, face capture
 * and GPS posts finish at once with fixed results, and a single clock event is returned unchanged.
 * Batch clock events get random ids, and break posts return the one-entry map held by this
 * instance's MockDataClockEventApi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.ClockEvents
{
  using GpsTrakLocationModel = VelraNia.Mobile.Models.GpsTrakLocationModel;

  public class MockClockEventSyncApi : IClockEventSyncApi
  {
    private MockDataClockEventApi _mockDataClockEventApi = new MockDataClockEventApi();

    public Task DeleteClockEventAttachment(int serverClockEventId, Guid attachmentId, string notifyId) => Task.CompletedTask;

    /// <summary>
    /// Sends the single break through the batch call and returns the first value in the map, or 0
    /// if the map is empty. With the fixed map of 1 to 1, it returns 1.
    /// </summary>
    public async Task<int> PostBreakAsync(BreakModel breakModel, string notifyId)
    {
      var result = await PostBreaksAsync(new[] { breakModel }, notifyId);

      if (result.Count > 0)
        return result.FirstOrDefault().Value;

      return 0;
    }

    public Task<IDictionary<int, int>> PostBreaksAsync(IEnumerable<BreakModel> breaks, string notifyId)
      => Task.FromResult(_mockDataClockEventApi.GetPostBreak);

    public Task<ClockEventModel> PostClockEventAsync(ClockEventModel clockEventModel, string notifyId)
      => Task.FromResult(clockEventModel);

    public Task PostClockEventAttachment(ClockEventAttachmentModel attachment, string notifyId) => Task.CompletedTask;

    public Task PostClockEventAttachments(int serverClockEventId, IEnumerable<ClockEventAttachmentModel> attachments, string notifyId) => Task.CompletedTask;

    public Task<IEnumerable<ClockEventModel>> PostClockEventsAsync(
      IEnumerable<ClockEventModel> clockEventModels,
      string notifyId)
    {
      var random = new Random();
      var result = new List<ClockEventModel>();

      foreach (var clockEvent in clockEventModels)
      {
        // The incoming model object is changed in place, since ClockEventModel must be a class for
        // this assignment to compile, so the caller's objects get the random non-negative id as
        // well. Ids are not checked for uniqueness.
        clockEvent.ClockEventId = random.Next();

        result.Add(clockEvent);
      }

      return Task.FromResult(result.AsEnumerable());
    }

    public Task PostDeviceClockChanges(IEnumerable<DeviceClockChangeModel> changes) => Task.CompletedTask;

    public Task<ResponsePackage<bool>> PostFaceCapture(ClockEventFaceAttachmentModel attachment, string notifyId) => Task.FromResult(ResponsePackage<bool>.Success(true));

    /// <summary>
    /// Reports location id 1 whatever the input is.
    /// </summary>
    public Task<int?> PostGpsTrakLocationAsync(GpsTrakLocationModel locationModel, int clockEventId, string notifyId)
      => Task.FromResult((int?) 1);
  }
}
