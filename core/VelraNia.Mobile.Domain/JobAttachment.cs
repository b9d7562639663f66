/*
 * Links an attachment Guid to a job id.
 */
using System;
namespace VelraNia.Mobile.Domain
{
    public class JobAttachment : IDataAccessCompare<JobAttachment>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public Guid AttachmentId { get; set; }
        public int JobId { get; set; }
        [Ignore]
        public Attachment? Attachment { get; set; }

        /// <summary>
        /// Only JobId is compared, so a changed AttachmentId alone reports no difference.
        /// </summary>
        public bool AreDifferent(JobAttachment data)
        {
            return JobId != data.JobId;
        }
    }
}
