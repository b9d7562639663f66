/*
 * Stores a comment attached to an entity, which is identified by an association type code plus
 * either an int id or a Guid. The comment also carries sync flags and its created, updated and
 * deleted dates. The Ignore-marked members carry display data filled in by callers.
 * DateCreatedText picks a coarser format the older the comment is.
 */
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Domain
{
  public class Comment : IDataAccessCompare<Comment>
  {
    [PrimaryKey, AutoIncrement]
    public int CommentId { get; set; }
    /// <summary>
    /// Persisted only as the single byte code; the setter casts the enum to byte.
    /// </summary>
    [Ignore]
    public CommentAssociationType AssociationType
    {
      get { return (CommentAssociationType)this.AssociationTypeCode; }
      set { this.AssociationTypeCode = (byte)value; }
    }
    public byte AssociationTypeCode { get; set; }
    public int? AssociationId { get; set; }
    public Guid? AssociationGuid { get; set; }
    public string? Message { get; set; }
    public int EmployeeId { get; set; }
    public bool IsSynced { get; set; }
    public bool IsNew { get; set; }

    public DateTime DateCreated { get; set; }
    public DateTime? DateUpdated { get; set; }
    public DateTime? DateDeleted { get; set; }

    [Ignore]
    public List<int>? RecipientEmployeeIds { get; set; }
    [Ignore]
    public List<CommentAttachment>? Attachments { get; set; }
    [Ignore]
    public string? EmployeeName { get; set; }
    [Ignore]
    public string? EmployeeAvatar { get; set; }
    [Ignore]
    public string? EmployeeColor { get; set; }

    [Ignore]
    public string DateCreatedText
    {
      get
      {
        // Chooses one of three tiers: a comment created today in local time shows only the time,
        // one from the last seven days shows day and time, and anything older shows a short date.
        // For example, a comment from three days ago takes the second branch.
        if(DateCreated.ToLocalTime().Date == DateTime.Now.Date)
        {
          return new CSDateTimeLocale(DateCreated.ToLocalTime()).Time;
        }
        else if(DateCreated > DateTime.UtcNow.AddDays(-7))
        {
          return new CSDateTimeLocale(DateCreated.ToLocalTime()).DayTime;
        }
        else
        {
          return new CSDateTimeLocale(DateCreated.ToLocalTime()).ShortDateTime;
        }
      }
    }

    [Ignore]
    public IEnumerable<CommentMessagePart>? MessageParts { get; set; }

    [Ignore]
    public bool IsOwner { get; set; }

    public bool AreDifferent(Comment data)
    {
      // CommentId, DateCreated and the unstored members are not compared.
      return
        this.AssociationType != data.AssociationType ||
        this.AssociationId != data.AssociationId ||
        this.AssociationGuid != data.AssociationGuid ||
        this.Message != data.Message ||
        this.EmployeeId != data.EmployeeId ||
        this.IsSynced != data.IsSynced ||
        this.IsNew != data.IsNew ||
        this.DateUpdated != data.DateUpdated ||
        this.DateDeleted != data.DateDeleted;
    }
  }
}
