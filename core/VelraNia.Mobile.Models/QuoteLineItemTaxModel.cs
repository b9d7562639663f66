namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// One tax on a line item. Rate is a non-nullable decimal.
	/// </summary>
	public class QuoteLineItemTaxModel
	{
		public int? RemoteId { get; set; }

		public int? LineItemId { get; set; }

		public string Description { get; set; }

		public decimal Rate { get; set; }
	}
}
