/*
 * Holds an outgoing quote message with recipients, subject, body and attachments. Both collections
 * start as empty lists rather than null.
 */
using System;
using System.Collections.Generic;
namespace VelraNia.Mobile.Domain
{
	public class QuoteSend : IDataAccessCompare<QuoteSend>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid QuoteId { get; set; }
		public IEnumerable<string> Recipients { get; set; } = new List<string>();
		public string Subject { get; set; }
		public string Body { get; set; }
		public bool SendCopyToMyself { get; set; }
		public List<Attachment> Attachments { get; set; } = new List<Attachment>();
		/// <summary>
		/// Unlike the other types here, Id is compared. Recipients and Attachments are not, so a
		/// change made only to them returns false.
		/// </summary>
		public bool AreDifferent(QuoteSend data)
		{
		    if (QuoteId != data.QuoteId || Id != data.Id || Subject != data.Subject || Body != data.Body || SendCopyToMyself != data.SendCopyToMyself)
		    {
		        return true;
		    }
		    return false;
		}
	}
}
