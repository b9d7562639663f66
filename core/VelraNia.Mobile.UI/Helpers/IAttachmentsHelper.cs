using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Helpers
{
    /// <summary>
    /// A limit of 0 does not mean "return nothing". Per the summary below, it falls back to the
    /// implementation's default count.
    /// </summary>
    public interface IAttachmentsHelper
    {
        /// <summary>
        /// Get the list of attachments for the Clock Event by local Id ordered by creation date.
        /// </summary>
        /// <param name="localId">The clock event local id.</param>
        /// <param name="limit">The max amount to return, uses default implementation</param>
        IEnumerable<AttachmentModel> GetOrderedClockEventAttachments(int localId, int limit = 0);
    }
}
