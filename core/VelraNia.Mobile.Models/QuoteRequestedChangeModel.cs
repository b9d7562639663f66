using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// A change asked for on a quote, with its message, date and an optional employee.
	/// </summary>
	public class QuoteRequestedChangeModel
	{
		public int? RemoteId { get; set; }

		public int? QuoteRequestedChangeId { get; set; }

		public Guid? QuoteId { get; set; }

		public string Message { get; set; }

		public DateTime DateCreated { get; set; }

		public int? EmployeeId { get; set; }
	}
}
