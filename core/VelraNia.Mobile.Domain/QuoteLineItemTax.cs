/*
 * Stores one named tax rate for a line item. QuoteLineItem.TaxTotal multiplies the sum of these
 * Rate values by the line Total, so 0.05 on 100 adds 5. AreDifferent reports a change in any field
 * other than Id.
 */
namespace VelraNia.Mobile.Domain
{
	public class QuoteLineItemTax : IDataAccessCompare<QuoteLineItemTax>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int LocalLineItemId { get; set; }
		public int? LineItemId { get; set; }
		public string Description { get; set; }
		public decimal Rate { get; set; }
		public bool IsSynced { get; set; }
        public bool IsDeleted { get; set; }
        public bool AreDifferent(QuoteLineItemTax data)
        {
            return !(this.LocalLineItemId == data.LocalLineItemId && this.LineItemId == data.LineItemId
                && this.Description == data.Description && this.Rate == data.Rate && this.IsSynced == data.IsSynced
                && this.IsDeleted == data.IsDeleted);
        }
    }
}
