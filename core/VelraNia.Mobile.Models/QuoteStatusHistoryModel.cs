/*
 * Records one status that a quote held, linked by QuoteId and stamped with its creation time.
 */
using System;

namespace VelraNia.Mobile.Models
{
	public class QuoteStatusHistoryModel
	{
		public int RemoteId { get; set; }

		public Guid QuoteId { get; set; }

		public QuoteStatusType Status { get; set; }

		public DateTime DateCreated { get; set; }
	}
}
