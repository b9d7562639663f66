/*
 * Stores a customer contact with name, role, email, notes and dates, plus unstored phones and job
 * ids. FullName builds a single-line display name, and AreDifferent decides whether two copies
 * differ, including their job id lists.
 */
using VelraNia.Mobile.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Domain
{
  public class Contact : IDataAccessCompare<Contact>
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int? ContactId { get; set; }
    public int CustomerId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Role { get; set; }
    public string Email { get; set; }
    public string Notes { get; set; }
    public bool IsPrimary { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DateUpdated { get; set; }
    public DateTime? DateDeleted { get; set; }
    public bool IsSynced { get; set; }

    [Ignore]
    public string FullName
    {
      // Null parts concatenate as empty, and only CRLF pairs become spaces; "Ana\r\nMaria" and
      // "Lee" give "Ana Maria Lee".
      get { return (this.FirstName + " " + this.LastName).Replace("\r\n", " ").Trim(); }
    }

    [Ignore]
    public List<ContactPhone>? Phones { get; set; }
    [Ignore]
    public List<int>? JobIds { get; set; }

    public bool AreDifferent(Contact data)
    {
      // Dates are compared after WithoutMilliSeconds is applied to both sides. A null JobIds on
      // either side always reports a difference. Otherwise the lists differ when their counts
      // differ or an id is missing from the other list, so [1, 2] and [2, 1] match. Id and Phones
      // are not compared.
      return this.ContactId != data.ContactId ||
        this.CustomerId != data.CustomerId ||
        this.FirstName != data.FirstName ||
        this.LastName != data.LastName ||
        this.Role != data.Role ||
        this.Email != data.Email ||
        this.Notes != data.Notes ||
        this.IsPrimary != data.IsPrimary ||
        this.DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds() ||
        this.DateUpdated.WithoutMilliSeconds() != data.DateUpdated.WithoutMilliSeconds() ||
        this.DateDeleted.WithoutMilliSeconds() != data.DateDeleted.WithoutMilliSeconds() ||
        this.IsSynced != data.IsSynced ||
        this.JobIds == null || data.JobIds == null || this.JobIds.Count != data.JobIds.Count || !this.JobIds.All(data.JobIds.Contains);
    }
  }
}
