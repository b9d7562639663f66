/*
 * Stores that an employee follows the comments on one association, identified as on Comment by a
 * type code plus an int id or a Guid, with sync and deletion flags.
 */
using System;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
  public class CommentFollower
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int EmployeeId { get; set; }
    [Ignore]
    public CommentAssociationType AssociationType
    {
      get { return (CommentAssociationType)this.AssociationTypeCode; }
      set { this.AssociationTypeCode = (byte)value; }
    }
    public byte AssociationTypeCode { get; set; }
    public int? AssociationId { get; set; }
    public Guid? AssociationGuid { get; set; }
    public bool IsSynced { get; set; }
    public bool IsDeleted { get; set; }
  }
}
