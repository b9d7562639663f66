using VelraNia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    using GpsTrakLocationModel = VelraNia.Mobile.Models.GpsTrakLocationModel;

    /// <summary>
    /// Sync calls for clock events and the data tied to them. Each method reports failure its own
    /// way, so callers must check each result by its own rule. PostGpsTrakLocationAsync returns
    /// null, and PostBreakAsync returns -1. PostClockEventsAsync returns only the events that were
    /// posted, or null. The attachment, delete and device clock calls return a bare Task. GPS
    /// points are tied to the clock event id held on the device. PostClockEventAttachments and
    /// DeleteClockEventAttachment take the server's clock event id, so the clock event must be
    /// posted and its server id stored before its attachments are sent or removed. PostBreaksAsync
    /// maps each local break id to the server id it was given. notifyId is passed on every call
    /// except PostDeviceClockChanges. PostFaceCapture is the only call that wraps its result in a
    /// ResponsePackage.
    /// </summary>
    public interface IClockEventSyncApi
    {
        /// <summary>
        /// Posts a single 'GPS Trak' acl to the server.  Keep in mind this is a single 'naked' acl and not to confuse with a location update of a clock event from the Velrania device.
        /// </summary>
        /// <param name="locationModel"></param>
        /// <param name="clockEventId">The clockEventId ide.  This is generally assigned by the mobile database(If not synced before).</param>
        /// <param name="notifyId">The notifyId.</param>
        /// <returns>Returns an id of the record when server sends back the expected confirmation.  If it does not match what we expect then return null</returns>
        Task<int?> PostGpsTrakLocationAsync(GpsTrakLocationModel locationModel, int clockEventId, string notifyId);

        /// <summary>
        /// Sends a break to the notifyId applied when consumed
        /// </summary>
        /// <param name="breakModel"></param>
        /// <param name="notifyId"></param>
        /// <returns>The break identifier object.  -1 signifies an error occurred.</returns>
        Task<int> PostBreakAsync(BreakModel breakModel, string notifyId);

        /// <summary>
        /// Sends a list of breaks
        /// </summary>
        /// <param name="breaks">The breaks.</param>
        /// <param name="notifyId">The notifyId.</param>
        /// <returns>Returns a List of local ids matched to a server id</returns>
        Task<IDictionary<int, int>> PostBreaksAsync(IEnumerable<BreakModel> breaks, string notifyId);

        /// <summary>
        /// Posts the clock event asynchronous.  When successful, the ServerId (pk to the server) is added to the LocalId key
        /// </summary>
        /// <param name="clockEventModel">The clock event model.</param>
        /// <param name="notifyId">The notifyId.</param>
        /// <returns>Returning the same model, but the ServerId column will be set to the server pk for the clockevent.</returns>
        Task<ClockEventModel> PostClockEventAsync(ClockEventModel clockEventModel, string notifyId);

        /// <summary>
        /// Posts a collection of clock event
        /// </summary>
        /// <param name="clockEventModels">The clock event models to post.</param>
        /// <param name="notifyId">The notifyId</param>
        /// <returns>Returns all the events that where successfully posted. But each ServerId column of ClockEventModel be updated with the pk to the server.  If null, then check error in exception log.</returns>
        Task<IEnumerable<ClockEventModel>> PostClockEventsAsync(IEnumerable<ClockEventModel> clockEventModels, string notifyId);

        /// <summary>
        /// Send messages to server regarding changes to device clock
        /// </summary>
        /// <param name="changes">List of changes</param>
        /// <returns>HttpStatusCode (Success = 200)</returns>
        Task PostDeviceClockChanges(IEnumerable<DeviceClockChangeModel> changes);

        /// <summary>
        /// Posts a single clock event attachment to the server.
        /// </summary>
        /// <param name="attachment"></param>
        /// <param name="notifyId"></param>
        /// <returns></returns>
        Task PostClockEventAttachment(ClockEventAttachmentModel attachment, string notifyId);

        /// <summary>
        /// Posts the clock event attachments.
        /// </summary>
        /// <param name="serverClockEventId"></param>
        /// <param name="attachments"></param>
        /// <param name="notifyId"></param>
        /// <returns></returns>
        Task PostClockEventAttachments(int serverClockEventId, IEnumerable<ClockEventAttachmentModel> attachments, string notifyId);

        /// <summary>
        /// Deletes the clock event attachment.
        /// </summary>
        /// <param name="serverClockEventId">The server clock event identifier.</param>
        /// <param name="attachmentId">The attachment identifier.</param>
        /// <param name="notifyId">The notify identifier.</param>
        /// <returns></returns>
        Task DeleteClockEventAttachment(int serverClockEventId, System.Guid attachmentId, string notifyId);

        /// <summary>
        /// Post the Facial Id attachment which is a subset of the other attachment styles
        /// </summary>
        /// <param name="attachment"></param>
        /// <param name="notifyId"></param>
        /// <returns></returns>
        Task<ResponsePackage<bool>> PostFaceCapture(ClockEventFaceAttachmentModel attachment, string notifyId);
    }
}
