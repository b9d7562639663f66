/*
 * Immutable message that carries a sequence of clock event attachments. The constructor stores the
 * sequence exactly as given, so a null argument stays null.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class AttachmentsAddedMessage : ApplicationMessage
    {
        public IEnumerable<ClockEventAttachment> Attachments { get; }

        public AttachmentsAddedMessage(object sender, IEnumerable<ClockEventAttachment> attachments)
            : base(sender) => Attachments = attachments;
    }
}
