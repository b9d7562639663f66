using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// One email address on a quote. Its ids are nullable and may be unset.
	/// </summary>
	public class QuoteEmailModel
	{
		public int? RemoteId { get; set; }

		public int? QuoteEmailId { get; set; }

		public Guid? QuoteId { get; set; }

		public string Email { get; set; }
	}
}
