/*
 * Immutable message that carries a server clock event id and an attachment Guid. The constructor
 * sets both once, together with the sender.
 */
using System;

namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class AttachmentDeletedMessage : ApplicationMessage
    {
        public int ServerClockEventId { get; }

        public Guid AttachmentId { get; }

        public AttachmentDeletedMessage(object sender, int serverClockEventId, Guid attachmentId)
            : base(sender)
        {
            ServerClockEventId = serverClockEventId;
            AttachmentId = attachmentId;
        }
    }
}
