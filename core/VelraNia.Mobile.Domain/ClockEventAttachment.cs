/*
 * Links a clock event to an Attachment by its Guid, storing both the local SQLite id and the
 * server id of the event. The Attachment object itself is ignored for storage and must be loaded
 * separately.
 */
using System;

namespace VelraNia.Mobile.Domain
{
    public class ClockEventAttachment: IDataAccessCompare<ClockEventAttachment>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int LocalClockEventId { get; set; }

        public int ClockEventId { get; set; }

        public Guid AttachmentId { get; set; }

        [Ignore]
        public Attachment Attachment { get; set; }

        public bool AreDifferent(ClockEventAttachment data)
        {
            // Compares only the three link columns; the Id key and the loaded Attachment are not
            // considered.
            if (this.LocalClockEventId != data.LocalClockEventId
                || this.AttachmentId != data.AttachmentId
                || this.ClockEventId != data.ClockEventId)
            {
                return true;
            }

            return false;
        }
    }
}
