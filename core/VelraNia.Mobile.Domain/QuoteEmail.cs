/*
 * Holds one recipient address tied to a quote. AreDifferent returns true when any field except Id
 * differs, and Email is compared with ordinal string equality.
 */
using System;

namespace VelraNia.Mobile.Domain
{
	public class QuoteEmail : IDataAccessCompare<QuoteEmail>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int? QuoteEmailId { get; set; }
		public int LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
		public string Email { get; set; }
		public bool IsSynced { get; set; }
        public bool AreDifferent(QuoteEmail data)
        {
            return !(QuoteEmailId == data.QuoteEmailId && LocalQuoteId == data.LocalQuoteId
                && QuoteId == data.QuoteId && Email == data.Email
                && IsSynced == data.IsSynced);
        }
	}
}
