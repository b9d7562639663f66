/*
 * Records a message tied to a quote, with its creation date and an optional EmployeeId. The
 * Employee object is kept alongside but is not compared.
 */
using System;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
	public class QuoteRequestedChange : IDataAccessCompare<QuoteRequestedChange>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int? QuoteRequestedChangeId { get; set; }
		public int LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
		public string Message { get; set; }
		public DateTime DateCreated { get; set; }
		public int? EmployeeId { get; set; }
		public bool IsSynced { get; set; }
		[Ignore]
		public Employee Employee { get; set; }
		/// <summary>
		/// Returns true when any field but Id and Employee differs; DateCreated passes through
		/// WithoutMilliSeconds on both sides.
		/// </summary>
		public bool AreDifferent(QuoteRequestedChange data)
		{
			return !(QuoteRequestedChangeId == data.QuoteRequestedChangeId && LocalQuoteId == data.LocalQuoteId
				   && QuoteId == data.QuoteId && Message == data.Message && DateCreated.WithoutMilliSeconds() == data.DateCreated.WithoutMilliSeconds()
				   && EmployeeId == data.EmployeeId && IsSynced == data.IsSynced);
		}
	}
}
