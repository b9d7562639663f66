/*
 * Links a clock event, by its integer id, to a named attachment identified by a Guid.
 */
using System;

namespace VelraNia.Mobile.Models
{
    public class ClockEventAttachmentModel
    {
        public int ClockEventId { get; set; }
        public string Name { get; set; }
        public Guid AttachmentId { get; set; }
    }
}
