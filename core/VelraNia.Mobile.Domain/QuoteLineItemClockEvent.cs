/*
 * Links a clock event to a line item by its local id and optional LineItemId, with sync and
 * deleted flags. AreDifferent returns true when any of these differs and ignores Id.
 */
namespace VelraNia.Mobile.Domain
{
	public class QuoteLineItemClockEvent : IDataAccessCompare<QuoteLineItemClockEvent>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int ClockEventId { get; set; }
		public int LocalLineItemId { get; set; }
		public int? LineItemId { get; set; }
		public bool IsSynced { get; set; }
		public bool IsDeleted { get; set; }
		public bool AreDifferent(QuoteLineItemClockEvent data)
		{
			return !(ClockEventId == data.ClockEventId && LocalLineItemId == data.LocalLineItemId
				&& LineItemId == data.LineItemId && IsSynced == data.IsSynced && IsDeleted == data.IsDeleted);
		}
	}
}
