/*
 * Joins a quote to an invoice through both local int ids and Guid ids, with an IsDeleted flag.
 * AreDifferent negates an all-fields-equal check that leaves out Id, so it returns true as soon as
 * one field differs.
 */
using System;

namespace VelraNia.Mobile.Domain
{
	public class QuoteInvoice : IDataAccessCompare<QuoteInvoice>
	{
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
		public int LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
		public int LocalInvoiceId { get; set; }
		public Guid? InvoiceId { get; set; }
		public bool IsSynced { get; set; }
		public bool IsDeleted { get; set; }
		public bool AreDifferent(QuoteInvoice data)
		{
			return !(this.LocalQuoteId == data.LocalQuoteId && this.QuoteId == data.QuoteId && this.LocalInvoiceId == data.LocalInvoiceId
				   && this.InvoiceId == data.InvoiceId && this.IsSynced == data.IsSynced && this.IsDeleted == data.IsDeleted);
		}
	}
}
