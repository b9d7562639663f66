/*
 * Groups the entity param objects that a comment screen passes along. The four constructors take
 * growing prefixes of one list: comment and contact first, then job, quote and invoice. Any
 * property a constructor does not take stays null, so readers must allow for missing job, quote or
 * invoice params.
 */
using VelraNia.Mobile.UI.Comments.Models;
using VelraNia.Mobile.UI.Customers;

namespace VelraNia.Mobile.UI.Comments
{
	public class EntityParamsCollection
	{
		public CommentEntityParams CommentEntityParams { get; }
		public JobEntityParams JobEntityParams { get; }
		public ContactEntityParams ContactEntityParams { get; }
		/// <summary>
		/// Through the using directive, this is the QuoteEntityParams type from
		/// VelraNia.Mobile.UI.Comments.Models.
		/// </summary>
		public QuoteEntityParams QuoteEntityParams { get; }
		public InvoiceEntityParams InvoiceEntityParams { get; }

		/// <summary>
		/// Leaves the job, quote and invoice params null.
		/// </summary>
		public EntityParamsCollection(CommentEntityParams commentEntityParams, ContactEntityParams contactEntityParams)
		{
			this.CommentEntityParams = commentEntityParams;
			this.ContactEntityParams = contactEntityParams;
		}

		public EntityParamsCollection(CommentEntityParams commentEntityParams, JobEntityParams jobEntityParams, ContactEntityParams contactEntityParams)
		{
			this.CommentEntityParams = commentEntityParams;
			this.JobEntityParams = jobEntityParams;
			this.ContactEntityParams = contactEntityParams;
		}

		/// <summary>
		/// Leaves only the invoice params null.
		/// </summary>
		public EntityParamsCollection(CommentEntityParams commentEntityParams, JobEntityParams jobEntityParams, ContactEntityParams contactEntityParams, QuoteEntityParams quoteEntityParams)
		{
			this.CommentEntityParams = commentEntityParams;
			this.JobEntityParams = jobEntityParams;
			this.ContactEntityParams = contactEntityParams;
			this.QuoteEntityParams = quoteEntityParams;
		}
		
		public EntityParamsCollection(CommentEntityParams commentEntityParams, JobEntityParams jobEntityParams, ContactEntityParams contactEntityParams, QuoteEntityParams quoteEntityParams, InvoiceEntityParams invoiceEntityParams)
		{
			this.CommentEntityParams = commentEntityParams;
			this.JobEntityParams = jobEntityParams;
			this.ContactEntityParams = contactEntityParams;
			this.QuoteEntityParams = quoteEntityParams;
			this.InvoiceEntityParams = invoiceEntityParams;
		}
	}
}
