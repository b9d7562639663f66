using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// One email address on an invoice. Its ids are nullable and may be unset.
	/// </summary>
	public class InvoiceEmailModel
	{
		public int? RemoteId { get; set; }

		public int? InvoiceEmailId { get; set; }

		public Guid? InvoiceId { get; set; }

		public string Email { get; set; }
	}
}
