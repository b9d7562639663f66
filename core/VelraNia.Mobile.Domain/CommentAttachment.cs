/*
 * Links an attachment, keyed by its Guid, to a comment, with a sync flag and the current and
 * previous deletion dates.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class CommentAttachment: IDataAccessCompare<CommentAttachment>
  {
    [PrimaryKey]
    public Guid AttachmentId { get; set; }
    public int CommentId { get; set; }
    public int EmployeeId { get; set; }
    public bool IsSynced { get; set; }
    public DateTime? DateDeleted { get; set; }
    public DateTime? PreviousDateDeleted { get; set; }

    [Ignore]
    public Attachment? Attachment { get; set; }

    /// <summary>
    /// Only the employee, the deletion date and the sync flag count, so changes to CommentId or
    /// PreviousDateDeleted are not detected.
    /// </summary>
    public bool AreDifferent(CommentAttachment data)
    {
      return
        this.EmployeeId != data.EmployeeId ||
        this.DateDeleted != data.DateDeleted ||
        this.IsSynced != data.IsSynced;
    }
  }
}
