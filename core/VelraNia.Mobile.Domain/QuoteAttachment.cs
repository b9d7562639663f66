/*
 * Links a quote, by local id and by QuoteId, to an attachment record. AreDifferent returns true
 * when any stored field differs.
 */
using System;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
	public class QuoteAttachment : IDataAccessCompare<QuoteAttachment>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
		public Guid AttachmentId { get; set; }
		public int? UploadingEmployeeId { get; set; }
		public bool IsSynced { get; set; }
		public DateTime? DateDeleted { get; set; }
		[Ignore]
		public Attachment Attachment { get; set; }
		/// <summary>
		/// Id and the Attachment object are left out; DateDeleted is compared through
		/// WithoutMilliSeconds.
		/// </summary>
		public bool AreDifferent(QuoteAttachment data)
		{
			return !(LocalQuoteId == data.LocalQuoteId && QuoteId == data.QuoteId && AttachmentId == data.AttachmentId 
				&& UploadingEmployeeId == data.UploadingEmployeeId && IsSynced == data.IsSynced 
				&& DateDeleted.WithoutMilliSeconds() == data.DateDeleted.WithoutMilliSeconds());
		}
	}
}
