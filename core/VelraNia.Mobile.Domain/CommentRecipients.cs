/*
 * Stores one recipient employee of a comment, with a deletion date marking removal.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class CommentRecipient
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int CommentId { get; set; }
    public int EmployeeId { get; set; }
    public DateTime? DateDeleted { get; set; }
  }
}
