using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// A transaction on an invoice. Amount is decimal, while Status and Method are raw ints, with
	/// MethodLabel giving the method as text.
	/// </summary>
	public class InvoiceTransactionModel
	{
		public int? RemoteId { get; set; }

		public int? InvoiceTransactionId { get; set; }

		public Guid? InvoiceId { get; set; }

		public decimal Amount { get; set; }

		public int Status { get; set; }

		public int Method { get; set; }

		public string MethodLabel { get; set; }

		public DateTime TransactionDate { get; set; }

		public string ReferenceNumber { get; set; }

		public string WePayPaymentId { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }
	}
}
