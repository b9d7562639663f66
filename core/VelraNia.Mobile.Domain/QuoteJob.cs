/*
 * Pairs an int JobId with an int QuoteId, unlike the Guid QuoteId of the other quote links.
 * AreDifferent returns true when any field but Id differs.
 */
namespace VelraNia.Mobile.Domain
{
	public class QuoteJob : IDataAccessCompare<QuoteJob>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int JobId { get; set; }
		public int QuoteId { get; set; }
		public bool IsSynced { get; set; }
		public bool IsDeleted { get; set; }
		public bool AreDifferent(QuoteJob data)
		{
			if (JobId != data.JobId || QuoteId != data.QuoteId || IsSynced != data.IsSynced || IsDeleted != data.IsDeleted)
			{
				return true;
			}
			return false;
		}
	}
}
